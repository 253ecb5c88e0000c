using System.Linq;

namespace Evmeria.DeviceCommunicator.SerialSupportLib.Entity
{
    /// <summary>
    /// A command of the serial monitors: its code then seven F4 fillers, 8 bytes on the line; each
    /// answer is 8 bytes too.
    /// </summary>
    public abstract class SerialSignal
    {
        public const int Length = 8;

        protected static byte[] Command(byte code, byte argument = 0xF4)
        {
            return new byte[] { code, argument, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 };
        }
    }

    /// <summary>
    /// Shake: AA, answered with 55.
    /// </summary>
    public class ShakeSignal : SerialSignal
    {
        public const byte Response = 0x55;
        public byte[] Signal = Command(0xAA);
    }

    /// <summary>
    /// ID confirm: A4 to A7, each answered with 8 characters of the device's name (F4 fills the rest).
    /// </summary>
    public class IDConfirmSignal : SerialSignal
    {
        public byte[][] Signals = { Command(0xA4), Command(0xA5), Command(0xA6), Command(0xA7) };

        public static string GetDeviceName(byte[][] answers)
        {
            return new string(answers.SelectMany(answer => answer).Where(b => b != 0xF4).Select(b => (char)b).ToArray());
        }
    }

    /// <summary>
    /// Record count: A2, answered with the count in byte 0.
    /// </summary>
    public class recordCountSignal : SerialSignal
    {
        public byte[] Signal = Command(0xA2);
    }

    /// <summary>
    /// Record content: A3 and the record number (1 to the count), answered with the 8-byte record.
    /// </summary>
    public class recordContentSignal : SerialSignal
    {
        public int RecordNumber;
        public byte[] Record;

        public byte[] Signal
        {
            get { return Command(0xA3, (byte)RecordNumber); }
        }
    }

    /// <summary>
    /// End of communication: F7, then F6; neither is answered.
    /// </summary>
    public class EndCommunicationSignal : SerialSignal
    {
        public byte[] Signal1 = Command(0xF7);
        public byte[] Signal2 = Command(0xF6);
    }

    /// <summary>
    /// The user count of a BC80 (kept for its transfer state; the BC80 reads through the common exchange).
    /// </summary>
    public class userCountSignal
    {
    }
}
