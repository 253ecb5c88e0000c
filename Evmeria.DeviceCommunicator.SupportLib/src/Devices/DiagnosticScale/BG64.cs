namespace Evmeria.DeviceCommunicator.SupportLib.Devices.DiagnosticScale
{
    /// <summary>
    /// Purpose : To read the BG64 scale, which has the USB id of BF105 (04D9:8010) and reads through
    /// BF105's exchange; the name in its memory is "BG64".
    /// </summary>
    public class BG64 : BF105
    {
    }
}
