using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Evmeria.Tests
{
    /// <summary>
    /// A folder of scripted devices for one test, named by EVMERIA_DEVICES.
    /// </summary>
    public class ScriptedDevices
    {
        public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public ScriptedDevices()
        {
            Environment.SetEnvironmentVariable("EVMERIA_DEVICES", Folder);
        }

        public void Plug(string name, IEnumerable<string> lines)
        {
            File.WriteAllLines(Path.Combine(Folder, name + ".txt"), lines);
        }

        public static string Hex(IEnumerable<byte> bytes)
        {
            return string.Join(" ", bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Starts the virtual serial cable (stubs/SerialCable/cable.py) on this script, linked as the given port.
        /// </summary>
        public Process StartCable(IEnumerable<string> lines, string port)
        {
            string script = Path.Combine(Folder, Path.GetFileName(port) + ".cable");
            File.WriteAllLines(script, lines);
            string cable = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/SerialCable/cable.py");
            var process = Process.Start(new ProcessStartInfo("python3", $"\"{cable}\" \"{script}\" {port}") { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.Equal("ready", process.StandardOutput.ReadLine());
            return process;
        }

        /// <summary>
        /// The serial exchange of the same monitors: the HID commands without the report ID.
        /// </summary>
        public static List<string> SerialAndonMonitor(params byte[][] records)
        {
            return AndonMonitor(records).Select(line => line.StartsWith("> 00 ") ? "> " + line.Substring(5) : line).ToList();
        }

        /// <summary>
        /// A command of the 0C45:7406 monitors (report ID, code, F4 fillers) and its 8-byte answer.
        /// </summary>
        public static IEnumerable<string> Step(byte code, byte[] answer, byte argument = 0xF4)
        {
            yield return "> " + Hex(new byte[] { 0x00, code, argument, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 });
            if (answer != null)
            {
                yield return "< " + Hex(answer);
            }
        }

        /// <summary>
        /// The exchange of the "Andon Blood Pressure Meter KD001" monitors that answers with these 8-byte records.
        /// </summary>
        public static List<string> AndonMonitor(params byte[][] records)
        {
            var lines = new List<string>();
            lines.AddRange(Step(0xAA, new byte[] { 0x55, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 }));
            byte[] name = Encoding.ASCII.GetBytes("Andon Blood Pressure Meter KD001");
            for (int i = 0; i < 4; i++)
            {
                lines.AddRange(Step((byte)(0xA4 + i), name.Skip(8 * i).Take(8).ToArray()));
            }

            lines.AddRange(Step(0xA2, new byte[] { (byte)records.Length, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4, 0xF4 }));
            for (int i = 0; i < records.Length; i++)
            {
                lines.AddRange(Step(0xA3, records[i], (byte)(i + 1)));
            }

            lines.AddRange(Step(0xF7, null));
            lines.AddRange(Step(0xF6, null));
            return lines;
        }

        /// <summary>
        /// The BM70 USB library exchange of BM75: 5A, then FF polls answered with up to 7 payload bytes a
        /// report (header 91, the two memory counts, 8-byte records) and 25 empty reports, then 5A.
        /// </summary>
        public static List<string> BM75Monitor(int memory1Count, int memory2Count, params byte[][] records)
        {
            string command5A = "> 00 5A 00 00 00 00 00 00 00", commandFF = "> 00 FF 00 00 00 00 00 00 00";
            var lines = new List<string> { command5A };
            byte[] data = new byte[] { 91, (byte)memory1Count, (byte)memory2Count }.Concat(records.SelectMany(record => record)).ToArray();
            for (int i = 0; i < data.Length; i += 7)
            {
                byte[] payload = data.Skip(i).Take(7).ToArray();
                lines.Add(commandFF);
                lines.Add("< " + Hex(new byte[] { 0x00, (byte)payload.Length }.Concat(payload).Concat(new byte[7 - payload.Length])));
            }

            for (int i = 0; i < 25; i++)
            {
                lines.Add(commandFF);
                lines.Add("< 00 00 00 00 00 00 00 00 00");
            }

            lines.Add(command5A);
            return lines;
        }

        /// <summary>
        /// The HID exchange of GL40 (and, with the 0A/0C 61 request before each later packet, GL44):
        /// input report 0A, output 0C 45, input report 0B answered with the header (count in bytes
        /// 9-10, record bytes from 13), then packets with record bytes from 8; 40-byte reports.
        /// </summary>
        public static List<string> GlucoseMeter(bool requestEachPacket, params byte[][] records)
        {
            var lines = new List<string> { "> 0A", "< 0A", "> 0C 45 00 00 00 00 00 00" };
            byte[] data = records.SelectMany(record => record).ToArray();
            for (int start = 0, offset = 13; start < data.Length || offset == 13; start += 40 - offset, offset = 8)
            {
                if (offset == 8 && requestEachPacket)
                {
                    lines.AddRange(new[] { "> 0A", "< 0A", "> 0C 61 00 00 00 00 00 00" });
                }

                byte[] packet = new byte[40];
                packet[0] = 0x0B;
                packet[1] = 0x01;
                packet[9] = offset == 13 ? (byte)records.Length : (byte)0;
                byte[] part = data.Skip(start).Take(40 - offset).ToArray();
                Array.Copy(part, 0, packet, offset, part.Length);
                lines.Add("> 0B");
                lines.Add("< " + Hex(packet));
            }

            return lines;
        }
    }
}
