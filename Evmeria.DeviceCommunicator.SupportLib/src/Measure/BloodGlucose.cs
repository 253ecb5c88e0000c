/*
 * Holds one glucose reading as settable properties; the two sugar values are stored independently,
 * one as int and one as decimal, with no conversion between them.
 */
using static Evmeria.DeviceCommunicator.SupportLib.Entity.General;
using System;

namespace Evmeria.DeviceCommunicator.SupportLib.Measure
{
    public class BloodGlucose
    {
        public DateTime Date { get; set; }
        public DateTime Time { get; set; }
        public int SugarInmgdL { get; set; }
        public decimal SugarInmmolL { get; set; }
        public MeasurementType MeasurementType { get; set; }
        public string SerialNumber { get; set; }
    }
}
