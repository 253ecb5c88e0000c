/*
 * Declares a measurement class that has no members.
 */
namespace Evmeria.DeviceCommunicator.SupportLib.Measure
{
    public class HeartRateMonitor
    {
    }
}
