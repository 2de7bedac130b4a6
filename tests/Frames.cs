using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MDSM22_Monitor.Tests
{
    /// <summary>
    /// Builds the frames a device sends, as the protocol comments lay them out.
    /// </summary>
    static class Frames
    {
        public static byte Checksum(byte[] bytes, int start, int end)
        {
            byte sum = 0;
            for (int i = start; i <= end; i++)
            {
                sum += bytes[i];
            }
            return (byte)(~sum + 1);
        }

        /// <summary>
        /// FF D8, a body full of 10, 3C and 3E bytes, FF D9.
        /// </summary>
        public static byte[] Jpeg(int length)
        {
            var image = new byte[length];
            for (int i = 2; i < length - 2; i++)
            {
                image[i] = (byte)(i % 9 == 0 ? 0x10 : i % 9 == 4 ? 0x3C : i % 9 == 7 ? 0x3E : i);
            }
            image[0] = 0xFF;
            image[1] = 0xD8;
            image[length - 2] = 0xFF;
            image[length - 1] = 0xD9;
            return image;
        }

        public static byte[] Snapshot(int part, int total, byte[] data)
        {
            var frame = new List<byte> { 0x5A, 0x79, 0x02, 0x01, 0x01, (byte)(data.Length >> 8), (byte)data.Length, (byte)part, 0x00, 0x00, (byte)total };
            frame.AddRange(data);
            frame.Add(Checksum(data, 0, data.Length - 1));
            frame.Add(0x5D);
            return frame.ToArray();
        }

        /// <summary>
        /// The 41-byte full status frame: speed 88, DSM event 0x15, driver "DAVID", latitude
        /// 32085300, longitude -34781800, 2026-12-13 10:20:30.
        /// </summary>
        public static byte[] FullStatus()
        {
            var frame = new byte[41];
            new byte[] { 0x5B, 0x79, 0x42, 0x53, 88 }.CopyTo(frame, 0);
            frame[8] = 0x15;
            Encoding.ASCII.GetBytes("DAVID").CopyTo(frame, 9);
            new byte[] { 0x01, 0xE9, 0x95, 0x34, 0xFD, 0xED, 0x45, 0x98 }.CopyTo(frame, 21);
            new byte[] { 0x07, 0xEA, 12, 13, 10, 20, 30 }.CopyTo(frame, 30);
            frame[39] = Checksum(frame, 1, 38);
            frame[40] = 0x5F;
            return frame;
        }

        public static byte[] Escape(byte[] data)
        {
            return data.SelectMany(b => b == 0x3C ? new byte[] { 0x10, 0x01 }
                                      : b == 0x3E ? new byte[] { 0x10, 0x02 }
                                      : b == 0x10 ? new byte[] { 0x10, 0x10 }
                                      : new[] { b }).ToArray();
        }

        /// <summary>
        /// STX, five prefix bytes, the payload, a checksum byte the parser drops, ETX.
        /// </summary>
        public static byte[] Eda(byte[] payload)
        {
            return new byte[] { 0x3C, 0x01, 0x02, 0x03, 0x04, 0x07 }.Concat(payload).Concat(new byte[] { 0x00, 0x3E }).ToArray();
        }
    }
}
