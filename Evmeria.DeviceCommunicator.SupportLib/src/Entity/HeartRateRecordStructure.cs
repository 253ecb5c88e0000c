namespace Evmeria.DeviceCommunicator.SupportLib.Entity
{
    //This is the Entity Class for recording the structure of New HeartRateMonitor(BM89).
    //This contains the below message Structure
    //HeartRateResultPacket ,HeartRateReadingPacket , SpeedReadingPacket , altitudeReadingPacket , trainingLapResultReadingPacket
    //,weightRecordResultPacket
    public class HeartRateRecordStructure
    {
        public byte[] HeartRateResultPacket = new byte[29];
        public byte[] HeartRateReadingPacket = new byte[2042];
        public byte[] SpeedReadingPacket = new byte[4073];
        public byte[] altitudeReadingPacket = new byte[4073];
        public byte[] trainingLapResultReadingPacket = new byte[431];
        public byte[] weightRecordResultPacket = new byte[70];
    }
}
