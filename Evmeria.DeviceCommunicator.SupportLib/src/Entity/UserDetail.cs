namespace Evmeria.DeviceCommunicator.SupportLib.Entity
{
    //BM85 Device specific
    //This class provide us the User Details for the BM85 Device 
    //It contains the attributes UserId ,UserInitials , Height ,Gender , ActivityLevel, Birthday ,NoOfObservations
    public class UserDetail
    {
        #region Constructor

        #endregion

        #region Properties
        public int UserId { get; set; }

        public string UserInitials { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// Gender uses the enum values 1 and 2, so a default of 0 matches neither member.
        /// </summary>
        public General.Gender Gender { get; set; }

        public int ActivityLevel { get; set; }

        /// <summary>
        /// Birthday is nullable, so a date that could not be decoded can be left empty.
        /// </summary>
        public System.DateTime? Birthday { get; set; }

        public int NoOfObservations { get; set; }

        public int RemainingObservations { get; set; }

        public int TargetWeight { get; set; }
        #endregion
    }
}
