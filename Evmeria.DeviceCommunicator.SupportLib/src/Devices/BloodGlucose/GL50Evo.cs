namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodGlucose
{
    using Evmeria.DeviceCommunicator.SCSISupportLib;

    /// <summary>
    /// Purpose : To read the GL50 Evo glucose meter over SCSI: GL50's readings, from the larger
    /// GL50 Evo memory, whose meal marker is stored as 0 to 3.
    /// </summary>
    public class GL50Evo : GL50
    {
        protected override int[] Transfer(SCSIMethods scsi)
        {
            return scsi.GL50EvoDataTransfer();
        }
    }
}
