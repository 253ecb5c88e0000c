namespace Evmeria.DeviceCommunicator.SerialSupportLib.Entity
{
    /// <summary>
    /// One GL32 glucose record.
    /// </summary>
    public class GlucoseRecordStreamFormat
    {
    }
}
