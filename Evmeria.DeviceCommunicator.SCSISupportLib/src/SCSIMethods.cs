namespace Evmeria.DeviceCommunicator.SCSISupportLib {
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// The class <c>SCSIMethods</c> is used for reading data from GL50 and GL50Evo devices.
    /// </summary>
    /// <remarks>
    /// The methods read the data from the devices and store it into an int array.
    /// </remarks>
    public class SCSIMethods
    {
        public unsafe int[] GL50DataTransfer()
        {
            ScsiDataTransferCPP.GL50 gl50 = new ScsiDataTransferCPP.GL50();
            int[] rawData = new int[4096];
            int* arr = gl50.ReadData();
            // Reads 4096 consecutive ints from the native pointer, unless an end marker is met
            // first.
            for (int i = 0; i < 4096; i++, arr++)
            {
                int value = *arr;
                try
                {
                    if (value < 255)
                    {
                        // Every eighth value (indexes 7, 15, …) is integer-divided by 64 before
                        // conversion, e.g. 200 becomes 3.
                        if ((i + 1) % 8 == 0)
                            value = (value / 64);
                        // Reads each value's hex digits as decimal digits, e.g. 0x25 (37) becomes
                        // 25. A value whose hex form has a letter A-F throws here, and the catch
                        // leaves that slot at 0.
                        rawData[i] = Convert.ToInt32(value.ToString("X"));
                    }
                    else
                    {
                        // A value of 255 or more ends the read. It is stored as 255, and every
                        // later slot stays 0.
                        rawData[i] = 255;
                        break;
                    }
                }
                catch (Exception)
                {

                }
            }
            return rawData;
        }

        /// <summary>
        /// Method to read data from GL50Evo
        /// </summary>
        /// <returns>Array of integers, containing the raw data</returns>
        public unsafe int[] GL50EvoDataTransfer()
        {
            ScsiDataTransferCPP.GL50 gl50 = new ScsiDataTransferCPP.GL50();
            int[] rawData = new int[7360];
            int* arr = gl50.ReadData();
            for (int i = 0; i < 7360; i++, arr++)
            {
                int value = *arr;
                try
                {
                    if (value < 255)
                    {
                        // The same hex-to-decimal reading as GL50DataTransfer, but with no divide
                        // on every eighth value.
                        rawData[i] = Convert.ToInt32(value.ToString("X"));
                    }
                    else
                    {
                        rawData[i] = 255;
                        break;
                    }
                }
                catch (Exception)
                {

                }
            }
            return rawData;
        }
        /// <summary>
        /// Method to read serial number from device
        /// </summary>
        /// <returns>Serial number of the device</returns>
        public unsafe string ReadSerialNo()
        {
            try
            {
                ScsiDataTransferCPP.GL50 gl50 = new ScsiDataTransferCPP.GL50();
                byte[] serialNo = new byte[10];
                int* arr = gl50.ReadSerialNo();
                for (int i = 0; i < 10; i++, arr ++)
                {
                    // The cast keeps only the low byte, so only a low byte of exactly 255 stops
                    // the loop.
                    byte value = (byte)(*arr);
                    try
                    {
                        if (value < 255)
                        {
                            serialNo[i] = value;
                        }
                        else
                        {
                            serialNo[i] = 255;
                            break;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                // The serial number ends at its 255 end byte or at the first unused zero byte.
                return Encoding.UTF8.GetString(serialNo.TakeWhile(b => b != 0 && b != 255).ToArray());
            }
            catch (Exception)
            {
                // Any failure while reading yields an empty serial number.
                return "";
            }
        }
        /// <summary>
        /// Method to check if device is connected to computer
        /// </summary>
        public bool CheckIfDeviceConnected()
        {
            ScsiDataTransferCPP.GL50 gl50 = new ScsiDataTransferCPP.GL50();
            return gl50.CheckIfDeviceIsConnected();
            
        }
    }
}
