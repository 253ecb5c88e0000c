/*
 * Decodes bit-packed values read from measuring devices into dates, times, user settings and
 * derived figures, and holds the enums shared for device signals and connection results. Most
 * decoders pass each byte-sized integer through ConvertToBinaryNumber to get an 8-character bit
 * string. When a field spans several bytes they join these strings, then cut fixed bit ranges with
 * Substring and turn each range back into a number with ConvertBinaryToInt, reading the most
 * significant bit first. The date, time and BF105 numeric decoders catch failures and return a
 * fallback value (the default DateTime, zero, an empty string or null) instead of throwing. The
 * ref-based decoders leave an argument unchanged when its bit pattern matches no case. Every
 * method is static and no state is shared.
 */
using System;
using System.Collections.Specialized;
using Evmeria.DeviceCommunicator.SerialSupportLib.Utility;
using Evmeria.DeviceCommunicator.SupportLib.HelperMethods;

namespace Evmeria.DeviceCommunicator.SupportLib.Entity
{
    public class General
    {
        public enum TimeMode
        {
            TimeMode12 = 0,
            TimeMode24 = 1
        }
        /// <summary>
        /// GetGenderAndAct casts the numbers 1 and 2 straight to this enum, so renumbering these
        /// values changes its results.
        /// </summary>
        public enum Gender
        {
            Male = 1,
            Female = 2
        }

        public enum GuestMode
        {
            ON=0,
            OFF=1
        }
        /// <summary>
        /// These numbers do not match the device codes: GetLanguageAndUnit and GetLanguageForBF105
        /// map code 0 to German and 1 to English, so a raw device code cannot simply be cast to
        /// this enum.
        /// </summary>
        public enum Language
        {
            English = 0,
            German = 1,
            French=2,
            Spanisch=3,   
            Italian=4,
        }
        /// <summary>
        /// Values 0 to 2 equal the codes read by GetUnitForBF105 and the two-bit patterns 00, 01
        /// and 10 in GetLanguageAndUnit.
        /// </summary>
        public enum Unit
        {
            Kg=0,
            Lb=1,
            St=2,
        }
        public enum MeasurementType
        {
            None=0,
            Pre = 1,
            Post = 2,
            Sports = 3,
        }

        /// <summary>
        /// Splits a 16-bit code into a high part (division by 256) and a low part (remainder) and
        /// decodes them as one packed date; for example, 25717 becomes 100 and 117.
        /// </summary>
        public static DateTime GetObservationDate(int dateCode)
        {
            int dateCode1 = (dateCode)/256;
            int dateCode2 = (dateCode)% 256;
            return CalculateDate(dateCode1, dateCode2);

        }

        // Calculate the appropriate date of a measurement.
        public static DateTime CalculateDate(int observedDateCode1, int observedDateCode2)
        {
            // Stays at the default DateTime if any step throws, so an unparsable code reaches the
            // caller as the minimum date and not as an exception.
            DateTime observedDate = new DateTime();
            try
            {
                // each bust should be of 8 bit length
                string data1 = ConvertToBinaryNumber(observedDateCode1);
                string data2 = ConvertToBinaryNumber(observedDateCode2);
                string observedDataCode = data1 + data2;
                // The 16 bits are laid out as year (7 bits), month (4) and day (5); seven bits
                // give offsets 0 to 127, so years run from 1920 to 2047, and 0110010 0011 01111
                // decodes to 1970, 3 and 15.
                int year = ConvertBinaryToInt(observedDataCode.Substring(0, 7)) + 1920;
                int month = ConvertBinaryToInt(observedDataCode.Substring(7, 4));
                // A month of 0 or above 12, or a day of 0 or past the end of the month, makes the
                // DateTime constructor throw, and the catch turns that into the default value.
                int day = ConvertBinaryToInt(observedDataCode.Substring(11, 5));

                //Start calculation.
                observedDate = new DateTime(year, month, day);
            }
            catch
            {

            }
            return observedDate;
        }

        // Calculate the date of a measurement including hour and minute.
        public static DateTime? CalculateDateWithHourAndMin(int observedDateCode1, int observedDateCode2,int observedHourCode,int observedMinCode)
        {
            try
            {
                // each bust should be of 8 bit length
                string data1 = ConvertToBinaryNumber(observedDateCode1);
                string data2 = ConvertToBinaryNumber(observedDateCode2);
                string observedDataCode = data1 + data2;
                // Uses the same 7/4/5-bit date layout as CalculateDate, but the hour and minute
                // arguments are plain numbers passed straight to DateTime and are not bit-decoded.
                int year = ConvertBinaryToInt(observedDataCode.Substring(0, 7)) + 1920;
                int month = ConvertBinaryToInt(observedDataCode.Substring(7, 4));
                int day = ConvertBinaryToInt(observedDataCode.Substring(11, 5));

                //Start calculation.
                DateTime observedDate = new DateTime(year, month, day, observedHourCode, observedMinCode, 0);
                return observedDate;
            }
            catch(Exception)
            {
                // Unlike CalculateDate, a failure here yields null, so callers can tell a bad code
                // from a real date; an hour above 23 or a minute above 59 also ends up here.
                return null;
            }
            
        }


        /// <summary>
        /// Splits the code into high and low parts the same way GetObservationDate does; the high
        /// part becomes the hours and the low part the minutes.
        /// </summary>
        public static TimeSpan GetObservationTime(int dateCode)
        {
            int timeCode1 = (dateCode) / 256;
            int timeCode2 = (dateCode) % 256;
            return CalculateTime(timeCode1, timeCode2);

        }

        public static TimeSpan CalculateTime(int observedDateCode1, int observedDateCode2)
        {
            // Stays zero if decoding fails.
            TimeSpan observedTime = new TimeSpan();
            try
            {
                // each bust should be of 8 bit length
                string data1 = ConvertToBinaryNumber(observedDateCode1);
                string data2 = ConvertToBinaryNumber(observedDateCode2);
                string observedTimeCode = data1 + data2;
                int hours = ConvertBinaryToInt(observedTimeCode.Substring(0, 8));
                // The first 8 bits are the hours and the next 8 the minutes; TimeSpan carries
                // hours above 23 and minutes above 59 into larger units, so only an invalid bit
                // string reaches the catch.
                int mins = ConvertBinaryToInt(observedTimeCode.Substring(8, 8));

                //Started calculation.
                observedTime = new TimeSpan(hours, mins, 0);
            }
            catch
            {

            }
            return observedTime;
        }

        // This method simply converts the passed integer value to binary format.
        public static string ConvertToBinaryNumber(int intValue)
        {
            // Wraps the integer's 32 bits in a BitVector32 so that ConversionMethods can render
            // them as text.
            BitVector32 bits = new BitVector32(intValue);
            string strBit = ConversionMethods.ConvertToString(bits);

            // Keeps the eight characters just before the final character of that text; the
            // decoders in this class cut the result at fixed offsets, so they depend on getting
            // exactly eight characters back.
            string strBit8 = strBit.Substring(strBit.Length - 9, 8);

            return strBit8;
        }

        // This method converts the formatted data in string to the integer format.
        public static int ConvertBinaryToInt(string data)
        {
            // Any character other than 0 or 1 raises a plain Exception, which the date and BF105
            // decoders catch and turn into their fallback results.
            if (!ValidBitString(data))
                throw new Exception();

            bool[] bits = new bool[data.Length];
            // Characters are read left to right with the most significant bit first, so 00000101
            // gives 5.
            for (int i = 0; i < data.Length; i++)
            {
                bits[i] = data[i] == '1';
            }

            uint parse = 0;
            // Each step shifts the running value left by one bit and sets the low bit for a 1;
            // strings longer than 32 characters lose their leading bits, and an empty string gives
            // 0.
            for (int i = 0; i < bits.Length; i++)
            {
                parse <<= 1;
                if (bits[i]) parse |= 1;
            }

            // Convert.ToInt32 throws OverflowException when the value exceeds int.MaxValue, which
            // happens for a 32-character string that starts with 1.
            return Convert.ToInt32(parse);
        }

        // Validates the passed string to contains only 1's and 0's.
        // If so, return true, else return false.
        public static bool ValidBitString(string data)
        {
            // Starts as true, so a null or empty string counts as valid; the loop stops at the
            // first character that is not 0 or 1.
            bool validBitString = true;

            if (data != null)
            {
                for (int index = 0; index < data.Length; index++)
                {
                    if ((data[index] != '0') && (data[index] != '1'))
                    {
                        validBitString = false;
                        break;
                    }
                }
            }

            return validBitString;
        }

        //Following Signals are constant in all cases
        public static string ConstantSignalFF = "255 255 255 255 255 255 255 255";
        /// <summary>
        /// Like the line above, each of these holds eight space-separated three-digit decimal byte
        /// values.
        /// </summary>
        public static string ConstantSignal00 = "000 000 000 000 000 000 000 000";
        public static string ConstantSignal00FFFF = "000 255 255 255 255 255 255 255";
        public static string ConstantSignalFF00FF = "255 255 255 255 255 000 255 255";


        /// <summary>
        /// Decodes one byte: the first bit gives the gender and the last three bits give the
        /// activity level.
        /// </summary>
        public static void GetGenderAndAct(int code, ref Gender gender, ref int act)
        {
            // each bust should be of 8 bit length
            string data1 = ConvertToBinaryNumber(code);
            // A leading 0 casts 1 to Gender (Male); anything else casts 2 (Female).
            gender = (General.Gender)(data1.Substring(0, 1) == "0" ? 1 : 2);
            // Patterns 000 to 100 map to levels 1 to 5; patterns 101 to 111 leave act holding
            // whatever value the caller passed in.
            switch (data1.Substring(data1.Length - 3, 3))
            {
                case "000":
                    act = 1;
                    break;
                case "001":
                    act = 2;
                    break;
                case "010":
                    act = 3;
                    break;
                case "011":
                    act = 4;
                    break;
                case "100":
                    act = 5;
                    break;
            }
        }

        /// <summary>
        /// Decodes one byte: the third character is the guest flag, the fourth and fifth give the
        /// unit, and the last three give the language.
        /// </summary>
        public static void GetLanguageAndUnit(int code, ref Language language, ref Unit unit, ref bool guestMode)
        {
            // each bust should be of 8 bit length
            string data1 = ConvertToBinaryNumber(code);
            guestMode = data1.Substring(2, 1) == "1";
            // The pattern 11 matches no case and leaves unit unchanged.
            switch (data1.Substring(3, 2))
            {
                case "00":
                    unit = Unit.Kg;
                    break;
                case "01":
                    unit = Unit.Lb;
                    break;
                case "10":
                    unit = Unit.St;
                    break;
                
            }
            // Device code 000 is German and 001 is English, the reverse of the enum's numbering;
            // patterns 101 to 111 leave language unchanged.
            switch (data1.Substring(data1.Length - 3, 3))
            {
                case "000":
                    language = Language.German;
                    break;
                case "001":
                    language = Language.English;
                    break;
                case "010":
                    language = Language.French;
                    break;
                case "011":
                    language = Language.Spanisch;
                    break;
                case "100":
                    language = Language.Italian;
                    break;
            }
        }
        public static decimal GetSugarInmmolL(string sugarInmgdL)
        {
            // The decimal constructor with scale 2 turns 1800 into 18.00, which is used as the
            // divisor.
            decimal molarMass = new decimal(1800, 0, 0, false, 2);
            decimal sugarInmmolL = ConversionMethods.ConvertToDecimal(sugarInmgdL) / molarMass;
            // Rounds to two places with Math.Round's default round-half-to-even rule; for example,
            // an input of 100 gives 5.5555… and returns 5.56.
            return Math.Round(sugarInmmolL, 2);
        }

        /// <summary>
        /// The BM55, BM58, BM85, BC58 and BM65 signal enums hold identical values; BM75 differs
        /// only in ShakeResponse.
        /// </summary>
        public enum BM55SignalType
        {
            Shake = 0x00,
            IDConfirm1 = 0x01,
            IDConfirm2 = 0x02,
            IDConfirm3 = 0x03,
            IDConfirm4 = 0x04,
            MemCount = 0x05,
            MemContent = 0x06,
            EndCommunication1 = 0x07,
            EndCommunication2 = 0x08,
            ShakeResponse = 0x55
        }

        public enum BM58SignalType
        {
            Shake = 0x00,
            IDConfirm1 = 0x01,
            IDConfirm2 = 0x02,
            IDConfirm3 = 0x03,
            IDConfirm4 = 0x04,
            MemCount = 0x05,
            MemContent = 0x06,
            EndCommunication1 = 0x07,
            EndCommunication2 = 0x08,
            ShakeResponse = 0x55
        }

        public enum BM85SignalType
        {
            Shake = 0x00,
            IDConfirm1 = 0x01,
            IDConfirm2 = 0x02,
            IDConfirm3 = 0x03,
            IDConfirm4 = 0x04,
            MemCount = 0x05,
            MemContent = 0x06,
            EndCommunication1 = 0x07,
            EndCommunication2 = 0x08,
            ShakeResponse = 0x55
        }

        public enum BC58SignalType
        {
            Shake = 0x00,
            IDConfirm1 = 0x01,
            IDConfirm2 = 0x02,
            IDConfirm3 = 0x03,
            IDConfirm4 = 0x04,
            MemCount = 0x05,
            MemContent = 0x06,
            EndCommunication1 = 0x07,
            EndCommunication2 = 0x08,
            ShakeResponse = 0x55
        }

        public enum BM65SignalType
        {
            Shake = 0x00,
            IDConfirm1 = 0x01,
            IDConfirm2 = 0x02,
            IDConfirm3 = 0x03,
            IDConfirm4 = 0x04,
            MemCount = 0x05,
            MemContent = 0x06,
            EndCommunication1 = 0x07,
            EndCommunication2 = 0x08,
            ShakeResponse = 0x55
        }

        public enum BM75SignalType
        {
            Shake = 0x00,
            IDConfirm1 = 0x01,
            IDConfirm2 = 0x02,
            IDConfirm3 = 0x03,
            IDConfirm4 = 0x04,
            MemCount = 0x05,
            MemContent = 0x06,
            EndCommunication1 = 0x07,
            EndCommunication2 = 0x08,
            /// <summary>
            /// BM75 uses 0x5A as its shake response instead of the 0x55 that the other models use.
            /// </summary>
            ShakeResponse = 0x5A
        }

        public enum ConnectionStatus
        {
            Success = 1,
            Failure = 2
        }

        public enum ConnectionErrorCode
        {
            NoDeviceDriverDetected = 1,
            NoDeviceDetected = 2,
            NoDataFound = 3,
            DeviceNeedsToBeDetectedAgain = 4,
            DataTransferFailure = 5,
            FormateDataError = 6,
            DeviceNeedsToReset=7
        }



        #region " For BF105 New Signal Structure" +

        /// <summary>
        /// this method calculates the date from year ,month and day received from the device
        /// </summary>
        /// <param name="year_yH"></param>
        /// <param name="year_yL"></param>
        /// <param name="month"></param>
        /// <param name="day"></param>
        /// <returns></returns>
        public static DateTime CalculateDateForBF105(int year_yH, int year_yL, int month, int day)
        {
            // Month and day are used as given and only the year is bit-decoded; any failure, such
            // as month 13, leaves the default DateTime.
            DateTime observedDate = new DateTime();
            try
            {
                // each bust should be of 8 bit length
                string yearHigh = ConvertToBinaryNumber(year_yH);
                string yearLow = ConvertToBinaryNumber(year_yL);
                // The two 8-bit strings form a 16-bit year with the high byte first, so 00000111
                // followed by 11100100 gives 2020.
                string forYear = yearHigh + yearLow;
                //Start calculation.
                
                observedDate = new DateTime(ConvertBinaryToInt(forYear), month, day);
            }
            catch
            {

            }
            return observedDate;
        }

        /// <summary>
        /// this method will combine the alphabets recieved in bytes of data in a string format
        /// </summary>
        /// <param name="letter1"></param>
        /// <param name="letter2"></param>
        /// <param name="letter3"></param>
        /// <returns></returns>
        public static string GetUserInitialForBF105(int letter1, int letter2, int letter3)
        {
            string userInitials = "";
            // If any of the three codes is 0, the result is an empty string, so partly set
            // initials are not returned.
            if (letter1 != 0 && letter2 !=0 && letter3 != 0)
            {
                try
                {
                    // Each code is taken as a UTF-16 character code; Convert.ToChar throws for
                    // values outside 0 to 65535, and the catch then leaves the empty string.
                    userInitials = Convert.ToChar(letter1).ToString() + Convert.ToChar(letter2).ToString() + Convert.ToChar(letter3).ToString();
                }
                catch
                {
                }
            }
            return userInitials;
        }

        /// <summary>
        /// this methods return the equivalent integer value of the data sent in two bytes of data.
        /// </summary>
        /// <param name="letter1"></param>
        /// <param name="letter2"></param>
        /// <returns></returns>
        public static int GetDataForBF105(int letter1, int letter2)
        {
            int value = 0;
            try
            {
                // Joins the two 8-bit strings high byte first into a 16-bit value, so 00000001 and
                // 00101100 give 300; any failure returns 0.
                value = ConvertBinaryToInt(ConvertToBinaryNumber(letter1) + ConvertToBinaryNumber(letter2)); 
                
            }
            catch
            {
            }
            return value;
        }

        /// <summary>
        /// this method calculate the amr of a user . we are using the basic bmr and activity level and gender for this caluclation
        /// </summary>
        /// <param name="bmr"></param>
        /// <param name="gender"></param>
        /// <param name="activityLevel"></param>
        /// <returns></returns>
        public static int GetUserAMRForBF105(int bmr,Gender gender, int activityLevel)
        {
            // Men and women share the level 1 factor but differ at levels 2 to 5; any other level
            // returns bmr unchanged.
            int amr = 0;
            if (gender == Gender.Male)
            {
                switch (activityLevel)
                {
                    case 1://“Sedentary”
                        amr = (int)(bmr * 1.15);
                        break;
                    case 2://“Moderate”
                        amr = (int)(bmr * 1.4);
                        break;
                    case 3://“Active”
                        // The int cast truncates toward zero: a bmr of 1500 gives 2250, and 1001
                        // gives 1501, not 1501.5.
                        amr = (int)(bmr * 1.5);
                        break;
                    case 4://“Very Active”
                        amr = (int)(bmr * 1.85);
                        break;
                    case 5://“Extreme Active”
                        amr = (int)(bmr * 2.1);
                        break;
                    default:
                        amr = bmr;
                        break;
                }
            }
            else
            {
                switch (activityLevel)
                {
                    case 1://“Sedentary”
                        amr = (int)(bmr * 1.15);
                        break;
                    case 2://“Moderate”
                        amr = (int)(bmr * 1.35);
                        break;
                    case 3://“Active”
                        amr = (int)(bmr * 1.45);
                        break;
                    case 4://“Very Active”
                        amr = (int)(bmr * 1.7);
                        break;
                    case 5://“Extreme Active”
                        // Plain integer multiplication keeps this result exact; for example, 1500
                        // becomes 3000.
                        amr = bmr * 2;
                        break;
                    default:
                        amr = bmr;
                        break;
                }
            }
            return amr;
        }

        /// <summary>
        /// this method calculates the date time ticks 
        /// </summary>
        /// <param name="datepart1"></param>
        /// <param name="datepart2"></param>
        /// <param name="datepart3"></param>
        /// <param name="datepart4"></param>
        /// <returns></returns>
        public static int GetDateTicksForBF105(int datepart1,int datepart2,int datepart3,int datepart4)
        {
            int ticks = 0;
            try
            {
                // Four 8-bit strings make a 32-bit value, high byte first; if its top bit is 1 the
                // conversion overflows int and the method returns 0, as it does for any other
                // failure.
                ticks = ConvertBinaryToInt(ConvertToBinaryNumber(datepart1) + ConvertToBinaryNumber(datepart2) + ConvertToBinaryNumber(datepart3) + ConvertToBinaryNumber(datepart4));

            }
            catch
            {
            }
            return ticks;
        }

        /// <summary>
        /// this method create the time from the seconds received in ticks variable of the device
        /// </summary>
        /// <param name="ticks"></param>
        /// <returns></returns>
        public static DateTime GetDateBF105(int ticks)
        {
            DateTime dteCal = DateTime.Now;
            // A tick count of 0 returns the current local time instead of a decoded date.
            if (ticks != 0)
            {
                try
                {
                    dteCal = new DateTime(2000, 1, 1, 0, 0, 0, 0);
                    // Ticks are whole seconds counted from midnight at the start of the year 2000,
                    // so 86400 gives one day after that point; negative values move earlier.
                    dteCal = dteCal.AddSeconds(ticks);
                }
                catch
                {
                }
            }
            return dteCal;
        }

        /// <summary>
        /// this method returns the language based on code received from the device
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static Language GetLanguageForBF105(int code)
        {
            Language language = Language.English;
            // Switching on the text form matches the same cases as switching on the number; as in
            // GetLanguageAndUnit, 0 is German and 1 is English, and codes outside 0 to 4 fall back
            // to English.
            switch (code.ToString())
            {
                case "0":
                    language = Language.German;
                    break;
                case "1":
                    language = Language.English;
                    break;
                case "2":
                    language = Language.French;
                    break;
                case "3":
                    language = Language.Spanisch;
                    break;
                case "4":
                    language = Language.Italian;
                    break;

            }
            return language;
        }

        /// <summary>
        /// this method returns the unit basedon the code received
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static Unit GetUnitForBF105(int code)
        {
            // Codes 0 to 2 map to the enum value with the same number; any other code falls back
            // to Kg.
            Unit unit = Unit.Kg;
            switch (code.ToString())
            {
                case "0":
                    unit = Unit.Kg;
                    break;
                case "1":
                    unit = Unit.Lb;
                    break;
                case "2":
                    unit = Unit.St;
                    break;
            }
            return unit;
        }

        /// <summary>
        /// this method returns the timemode based on the code recieved
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static TimeMode GetTimeModeForBF105(int code)
        {
            // 0 means 12-hour mode and 1 means 24-hour mode; any other code falls back to 12-hour
            // mode.
            TimeMode timemode = TimeMode.TimeMode12;
            switch (code.ToString())
            {
                case "0":
                    timemode = TimeMode.TimeMode12;
                    break;
                case "1":
                    timemode = TimeMode.TimeMode24;
                    break;

            }
            return timemode;
        }

        /// <summary>
        /// this method returns the guestmode based on the code received i.e true/false
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static bool GetGuestModeForBF105(int code)
        {
            // Only code 1 yields true; 0 and every other code yield false.
            switch (code.ToString())
            {
                case "0":
                    return false;
                case "1":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// this method returns the gender based on the code received from the device.
        /// further the code is processed to get the activitylevel
        /// </summary>
        /// <param name="code"></param>
        /// <param name="gender"></param>
        /// <param name="act"></param>
        public static void GetGenderAndActForBF105(int code, ref Gender gender, ref int act)
        {
            // each bust should be of 8 bit length
            string data1 = ConvertToBinaryNumber(code);
            // Unlike GetGenderAndAct, the gender here comes from the first four bits, and only
            // 0000 and 0001 are expected values.
            if (data1.Substring(0, 4) == "0000")
            {
                gender = Gender.Male;
            }
            else if (data1.Substring(0, 4) == "0001")
            {
                gender = Gender.Female;
            }
            else
            {
                // An unexpected pattern defaults to Female and is written to the memory log
                // instead of throwing.
                gender = Gender.Female;
                SerialSupportLib.Utility.HelperMethods.WriteIntoMemoryLog("Error occured in parsing gender , Wrong value : " + data1);
            }
            // The activity level uses the same last-three-bit mapping as GetGenderAndAct; patterns
            // 101 to 111 leave act unchanged.
            switch (data1.Substring(data1.Length - 3, 3))
            {
                case "000":
                    act = 1;
                    break;
                case "001":
                    act = 2;
                    break;
                case "010":
                    act = 3;
                    break;
                case "011":
                    act = 4;
                    break;
                case "100":
                    act = 5;
                    break;
            }
        }

        #endregion
    }
}
