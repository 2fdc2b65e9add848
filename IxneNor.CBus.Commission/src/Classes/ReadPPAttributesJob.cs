using System.Collections.Generic;
using System.Threading.Tasks;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.CGate.CommandApi;

namespace IxneNor.CBus.Commission.Classes
{
    /// <summary>Defines a job for reading values of the backup editor attributes from C-Bus Toolkit database.</summary>
    public class ReadPPAttributesJob : BasePPSessionJob
    {
        private IEnumerable<string> ppattributenames; // null if read all attributes available

        /// <summary>Readonly retrieved value of PPAttributes from C-Bus Toolkit database is available here on successful completion of job.</summary>
        public Dictionary<string, string> PPAttributes { get; private set; }

        /// <inheritdoc/>
        public override string Activity { get; protected set; } = string.Empty;

        /// <summary>Constructor for read pp attribute job.</summary>
        /// <param name="cgatesrv">ICGate service</param>
        /// <param name="networksvc">Network service</param>
        /// <param name="prjname">Project name</param>
        /// <param name="networkaddr">Target network address</param>
        /// <param name="unitaddr">Unit address</param>
        /// <param name="ppattrnames">PP attribute names</param>
        public ReadPPAttributesJob(ICGateService cgatesrv, INetworkService networksvc, string prjname, int networkaddr, int unitaddr, IEnumerable<string> ppattrnames) : base(cgatesrv, networksvc, prjname, networkaddr, unitaddr)
        {
            Log.Trace("Entered (ReadPPAttributesJob)");

            if (cgatesrv == null) throw new System.ArgumentNullException(nameof(cgatesrv));
            if (networksvc == null) throw new System.ArgumentNullException(nameof(networksvc));
            ppattributenames = ppattrnames;

            Log.Trace("Exited (ReadPPAttributesJob)");
        }

        #region Job

        /// <inheritdoc/>
        protected override async Task RunSessionAsync(string sessionname)
        {
            Log.Trace("Entered (RunSessionAsync)");

            if (sessionname == null) throw new System.ArgumentNullException(nameof(sessionname));

            string unitpath = $"//{projectname}/p/{networkaddress}/{unitaddress}";

            // A named read loads with false and a full read loads with true.
            if (ppattributenames != null)
            {
                // read attributes by name from PP Editor.
                // note: database might not have an attribute so wrap command in try/catch to handle this gracefully.

                PPAttributes = new Dictionary<string, string>();
                await cgateservice.SendPPLoadCommand(sessionname, unitpath, false, CommandPriority.High);

                // Each name is fetched separately so that one missing attribute does not stop the
                // rest. A name whose get fails with server code 460 is left out of PPAttributes
                // rather than stored with an empty value; any other failure fails the job.
                foreach (var attrname in ppattributenames)
                {
                    try
                    {
                        var result = await cgateservice.SendPPGetCommandAsync(sessionname, attrname, CommandPriority.High);

                        PPAttributes.Add(attrname, result[attrname]);
                    }
                    catch (CommandException e)
                    {
                        if (e.ServerCode == 460)
                        {
                            // attribute not in database, continue
                            continue;
                        }

                        throw;
                    }
                }
            }
            else
            {
                // read all attributes from PP Editor.

                await cgateservice.SendPPLoadCommand(sessionname, unitpath, true, CommandPriority.High);

                // All attributes come back in one call, and the returned dictionary becomes
                // PPAttributes as is.
                PPAttributes = await cgateservice.SendPPGetCommandAsync(sessionname, "*", CommandPriority.High);
            }
            Log.Trace("Exited (RunSessionAsync)");
        }

        #endregion
    }
}
