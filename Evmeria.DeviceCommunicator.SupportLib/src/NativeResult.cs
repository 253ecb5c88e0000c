namespace Evmeria.DeviceCommunicator.SupportLib
{
    /// <summary>
    /// Results of the HID-to-UART calls, with the library's own INVALID_UART_CONFIG for a
    /// configuration that reads back different from what was set.
    /// </summary>
    public enum NativeResult
    {
        SUCCESS = 0x00,
        INVALID_HANDLE = 0x02,
        INVALID_UART_CONFIG = 0x100
    }
}
