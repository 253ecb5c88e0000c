namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodGlucose
{
    /// <summary>
    /// Purpose : To read the GL49 glucose meter through GL44's exchange and USB ids.
    /// </summary>
    public class GL49 : GL44
    {
    }
}
