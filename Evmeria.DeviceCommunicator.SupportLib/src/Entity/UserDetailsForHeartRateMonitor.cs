/*
 * Holds a heart-rate monitor user's profile and session figures as plain settable properties with
 * no checks; Gender uses General.Gender, and every other value is an int except fatBurned, which
 * is a float.
 */
namespace Evmeria.DeviceCommunicator.SupportLib.Entity
{
    public class UserDetailsForHeartRateMonitor
    {
        #region Properties

        public General.Gender Gender { get; set; }

        public int age { get; set; }

        public int weight { get; set; }

        public int height { get; set; }

        public int HiLimit { get; set; }

        public int LoLimit { get; set; }

        public int HRMax { get; set; }

        public int maximumHR { get; set; }

        public int averageHR { get; set; }

        public int maximumAltitude { get; set; }

        public int calorieBurned { get; set; }

        public float fatBurned { get; set; }

        #endregion
    }
}
