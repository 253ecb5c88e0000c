/*
 * Holds only a device connection status.
 */
using Evmeria.DeviceCommunicator.SerialSupportLib.Enums;

namespace Evmeria.DeviceCommunicator.SerialSupportLib.Entity
{
    public class DeviceConnInfo
    {
        public Enums.Enums.ConnectionStatus connStatus;
    }
}
