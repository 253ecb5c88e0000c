namespace Evmeria.DeviceCommunicator.SupportLib.Devices.BloodPressure
{
    /// <summary>
    /// Purpose : To read the BM70 blood pressure monitor through the BM70 USB library exchange that
    /// BM75 uses (5A, FF polls, 5A), with BM75's USB id and record layout.
    /// </summary>
    public class BM70 : BM75
    {
    }
}
