namespace IxneNor.CBus.Commission.Services
{
    /// <summary>
    /// Agents of the 4-, 8- and 16-channel relay units (RELDN4A, RELDN8A, RELDN16A), registered by
    /// MainWindow.RegisterAgents; each only sets the channel count the base relay agent works from.
    /// </summary>
    public class RELDN4AGateAgent : CBusBaseRELDNXCGateAgent
    {
        public RELDN4AGateAgent()
        {
            supportedChannels = 4;
        }
    }

    public class RELDN8AGateAgent : CBusBaseRELDNXCGateAgent
    {
        public RELDN8AGateAgent()
        {
            supportedChannels = 8;
        }
    }

    public class RELDN16AGateAgent : CBusBaseRELDNXCGateAgent
    {
        public RELDN16AGateAgent()
        {
            supportedChannels = 16;
        }
    }
}
