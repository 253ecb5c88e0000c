// Stand-in, not the product: the scripted device behind the device-access stand-ins.
// EVMERIA_DEVICES names a folder; each file in it is a plugged-in device, VVVV_PPPP.txt by its USB
// ids in hex (or a name such as GL50.txt). A file is lines "> hex bytes" (what the program must
// write next) and "< hex bytes" (what the device sends back after that write, one report or block a
// line); "#" starts a comment. A write that does not match the next "> " line gets no answer.
// A device keeps its place in the script from one caller to the next, as long as its file stays
// the same; once the script is through, the next write starts it over, as a new session would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Evmeria.DeviceCommunicator.Scripted
{
    public class ScriptedDevice
    {
        private static readonly Dictionary<string, ScriptedDevice> Plugged = new Dictionary<string, ScriptedDevice>();
        private readonly string text;
        private readonly List<KeyValuePair<char, byte[]>> lines = new List<KeyValuePair<char, byte[]>>();
        private readonly Queue<byte[]> answers = new Queue<byte[]>();
        private int next;

        private ScriptedDevice(string text)
        {
            this.text = text;
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Split('#')[0].Trim();
                if (line.Length > 0 && (line[0] == '>' || line[0] == '<'))
                {
                    byte[] bytes = line.Substring(1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(b => byte.Parse(b, NumberStyles.HexNumber)).ToArray();
                    lines.Add(new KeyValuePair<char, byte[]>(line[0], bytes));
                }
            }
        }

        /// <summary>
        /// The device of that file name, or null when it is not plugged in.
        /// </summary>
        public static ScriptedDevice Find(string name)
        {
            string folder = Environment.GetEnvironmentVariable("EVMERIA_DEVICES");
            string path = folder == null ? null : Path.Combine(folder, name + ".txt");
            if (path == null || !File.Exists(path))
            {
                return null;
            }

            string text = File.ReadAllText(path);
            ScriptedDevice device;
            if (!Plugged.TryGetValue(path, out device) || device.text != text)
            {
                Plugged[path] = device = new ScriptedDevice(text);
            }

            return device;
        }

        public static ScriptedDevice Find(int vendorId, int productId)
        {
            return Find(vendorId.ToString("X4") + "_" + productId.ToString("X4"));
        }

        /// <summary>
        /// Takes a write; when it is the next one the script expects, the device's answers to it are queued.
        /// </summary>
        public bool Write(byte[] data, int length)
        {
            if (next >= lines.Count)
            {
                next = 0;
            }

            if (lines.Count == 0 || lines[next].Key != '>' || !lines[next].Value.SequenceEqual(data.Take(length)))
            {
                return false;
            }

            for (next++; next < lines.Count && lines[next].Key == '<'; next++)
            {
                answers.Enqueue(lines[next].Value);
            }

            return true;
        }

        /// <summary>
        /// The next answer of the device, or null when it has nothing to send.
        /// </summary>
        public byte[] Read()
        {
            return answers.Count > 0 ? answers.Dequeue() : null;
        }
    }
}
