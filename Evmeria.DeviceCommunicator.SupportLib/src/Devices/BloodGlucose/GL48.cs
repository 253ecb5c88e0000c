namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodGlucose
{
    /// <summary>
    /// Purpose : To read the GL48 glucose meter through GL44's exchange and USB ids.
    /// </summary>
    public class GL48 : GL44
    {
    }
}
