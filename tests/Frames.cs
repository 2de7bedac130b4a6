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
