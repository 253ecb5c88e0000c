/*
 * Holds one user's profile together with a body-composition reading, as plain settable properties
 * with no logic. Weight and bone mass each appear in three separately stored unit variants, and
 * nothing here keeps them consistent, so whoever fills the object must set each one. Birthday is
 * nullable and can be absent, while MeasurementDate always has a value, defaulting to
 * DateTime.MinValue.
 */
using static Evmeria.DeviceCommunicator.SupportLib.Entity.General;
using System;

namespace Evmeria.DeviceCommunicator.SupportLib.Measure
{
    public class BF105UserData
    {
        public int UserId { get; set; }
        public string UserInitials { get; set; }
        public int Height { get; set; }
        public Gender Gender { get; set; }
        public int ActivityLevel { get; set; }
        public DateTime? Birthday { get; set; }
        public int NoOfObservations { get; set; }
        public int RemainingObservations { get; set; }
        public int TargetWeight { get; set; }
        public DateTime MeasurementDate { get; set; }
        public decimal WeightInKG { get; set; }
        public decimal WeightInLb { get; set; }
        public decimal WeightInSt { get; set; }
        public decimal BodyFat { get; set; }
        public decimal Water { get; set; }
        public decimal Muscles { get; set; }
        public decimal BonesInKG { get; set; }
        public decimal BonesInLb { get; set; }
        public decimal BonesInSt { get; set; }
        public decimal UpperBodyFat { get; set; }
        public decimal LowerBodyFat { get; set; }
        public decimal UpperBodyMuscles { get; set; }
        public decimal LowerBodyMuscles { get; set; }
        public int BMR { get; set; }
        public int AMR { get; set; }
    }
}
