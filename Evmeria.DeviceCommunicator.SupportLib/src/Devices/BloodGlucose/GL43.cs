namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodGlucose
{
    /// <summary>
    /// Purpose : To read the GL43 glucose meter through GL44's exchange and USB ids.
    /// </summary>
    public class GL43 : GL44
    {
    }
}
