/*
 * Carries one body-composition reading for a user as settable properties, with weight and bone
 * mass each stored in three unit variants that nothing here keeps in step.
 */
using System;

namespace Evmeria.DeviceCommunicator.SupportLib.Measure
{
    public class DiagnosticScale
    {
        #region Constructor
        public DiagnosticScale()
        {
            // Time is set to DateTime.MinValue, the same value default(DateTime) gives, so an
            // unset time and an unset Date read alike.
            Time = DateTime.MinValue;
        }
        #endregion
        #region Properties
        public int UserId { get; set; }
        public DateTime Date { get; set; }
        public DateTime Time { get; set; }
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
        #endregion
    }
}
