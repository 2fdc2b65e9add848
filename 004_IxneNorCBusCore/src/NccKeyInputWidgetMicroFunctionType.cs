namespace IxneNor.CBus.Core
{
    public enum NccKeyInputWidgetMicroFunctionType
    {
        /// <summary>
        /// The values run from 0x00 to 0x0F with no gaps; Idle is 0 and is the default.
        /// </summary>
        Idle = 0x00,
        Store1 = 0x01,
        Dncycle = 0x02,
        MemTog2 = 0x03,
        DnKey = 0x04,
        UpKey = 0x05,
        Recall2 = 0x06,
        Retrig = 0x07,
        Start = 0x08,
        RampOff = 0x09,
        RampRecall1 = 0x0A,
        Toggle = 0x0B,
        Recall1 = 0x0C,
        OnKey = 0x0D,
        EndRamp = 0x0E,
        OffKey = 0x0F
    }
}
