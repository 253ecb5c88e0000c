namespace Evmeria.DeviceCommunicator.SerialSupportLib.Entity
{
    /// <summary>
    /// The commands of a GL32 transfer.
    /// </summary>
    public class GL32Signal
    {
    }

    /// <summary>
    /// The records a GL32 transfer read.
    /// </summary>
    public class GL32ActualData
    {
    }
}
