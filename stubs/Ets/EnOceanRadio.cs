// Stand-in for the EnOcean radio traffic around the simulated gateway (Gateway.cs): the telegrams its
// radio module receives when someone presses a button or a sensor sends, read in order from a text
// file, and the telegrams the gateway sends itself (teach-in). Written from what the plug-in reads
// (LearnTeach: the layout of the spontaneous telegram); no radio is involved.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ets
{
    /// <summary>
    /// The EnOcean telegrams that reach a gateway, one after the other, and those it sends.
    /// <para>
    /// A telegram is written as its bytes in hex, in the layout the gateway reports it (property
    /// 206): the RORG, the data bytes, the sender ID (4 bytes) and the status byte. RPS (F6) and 1BS
    /// (D5) telegrams have one data byte (7 bytes in all), 4BS (A5) telegrams four, DB3..DB0 (10
    /// bytes). In a file: one telegram a line, spaces between bytes allowed, at most 10 bytes;
    /// everything after '#' and empty lines are left out. For example
    /// <code>
    /// F6 30 01 8A 4C 21 30          # rocker A pressed, sender 018A4C21
    /// D5 08 01 93 77 05 00          # window contact, learn button
    /// A5 08 28 0D 80 01 82 D3 10 00 # thermometer A5-02-05, teach-in, manufacturer 0x00D
    /// </code>
    /// </para>
    /// <para>
    /// The gateway hears the telegrams only while it listens (diagnosis or learn mode). A line
    /// "--" ends one such period: the telegrams after it come in the next one. When the gateway
    /// stops listening, the rest of the current period is not heard; without any "--" line every
    /// telegram waits for its turn.
    /// </para>
    /// </summary>
    public class EnOceanRadio
    {
        /// <summary>Bytes of the gateway's spontaneous telegram property (206).</summary>
        public const int MaxTelegramLength = 10;

        /// <summary>The "--" line in the queue of telegrams.</summary>
        private static readonly byte[] EndOfPeriod = new byte[0];

        private readonly Queue<byte[]> received = new Queue<byte[]>();

        /// <summary>The telegrams the gateway sent, in order.</summary>
        public readonly List<byte[]> Sent = new List<byte[]>();

        /// <summary>The telegrams of a text file (see the class); a FormatException names the file and line of a wrong one.</summary>
        public static EnOceanRadio FromFile(string path)
        {
            EnOceanRadio radio = new EnOceanRadio();
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                byte[] telegram = Parse(lines[i], path + ":" + (i + 1));
                if (telegram != null) radio.received.Enqueue(telegram);
            }
            return radio;
        }

        /// <summary>The telegram of one line, EndOfPeriod for "--", or null when the line holds none.</summary>
        private static byte[] Parse(string line, string where)
        {
            int comment = line.IndexOf('#');
            string hex = (comment < 0 ? line : line.Substring(0, comment)).Replace(" ", "").Replace("\t", "");
            if (hex == "--")
                return EndOfPeriod;
            if (hex.Length == 0)
                return null;
            if (hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit))
                throw new FormatException(where + ": \"" + line.Trim() + "\" is not a telegram in hex bytes.");
            if (hex.Length > 2 * MaxTelegramLength)
                throw new FormatException(where + ": a telegram has at most " + MaxTelegramLength + " bytes, not " + hex.Length / 2 + ".");
            return Gateway.Bytes(hex);
        }

        /// <summary>The telegrams that have not reached the gateway yet.</summary>
        public int Waiting { get { return received.Count(t => t != EndOfPeriod); } }

        /// <summary>The next telegram that reaches the gateway, or null when no more come in this period.</summary>
        public byte[] Receive()
        {
            return received.Count == 0 || received.Peek() == EndOfPeriod ? null : received.Dequeue();
        }

        /// <summary>The gateway stops listening: the rest of this period is not heard (nothing when there are no periods).</summary>
        public void StopListening()
        {
            if (!received.Contains(EndOfPeriod))
                return;
            while (received.Dequeue() != EndOfPeriod)
            {
            }
        }

        /// <summary>A telegram the gateway sends.</summary>
        public void Send(byte[] telegram)
        {
            Sent.Add((byte[])telegram.Clone());
        }

        /// <summary>The telegram in the file's notation, e.g. "F6 30 01 8A 4C 21 30".</summary>
        public static string Format(byte[] telegram)
        {
            return string.Join(" ", telegram.Select(b => b.ToString("X2")));
        }

        /// <summary>Makes this the radio traffic of every gateway of the devices (all hear the same telegrams).</summary>
        public void Reach(IEnumerable<object> devices)
        {
            foreach (object device in devices)
            {
                Gateway gateway = Gateway.Of(device);
                if (gateway != null) gateway.Radio = this;
            }
        }
    }
}
