/*
 * Drives a DeviceConnection end to end over a pty pair: each test opens it through PtyLine, writes
 * raw frames built by Frames, and takes the raised events from blocking queues. A check that
 * something happens waits up to PtyLine.Wait; a check that nothing happens waits PtyLine.Quiet and
 * expects an empty take.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace MDSM22_Monitor.Tests
{
    /// <summary>
    /// Each test plays the device on a pty pair against a connection built as MainForm builds it.
    /// </summary>
    public class DeviceConnectionTests
    {
        [Fact]
        public void ShortStatusAfterNoiseRaisesBasicPacket()
        {
            using var line = new PtyLine();
            var device = line.Connect(ProtocolType.MDSM22);
            var packets = PtyLine.Collect<BasicPacket>(h => device.OnBasicPacketReceived += h);

            // The leading 0x00 is noise before the 0x5B start; the parser must skip it and read
            // event 0x05.
            line.Send(new byte[] { 0x00, 0x5B, 0x79, 0x41, 0x05, 0x5F });

            Assert.Equal(0x05, PtyLine.Next(packets).DSMEvent);
        }

        [Fact]
        public void FullStatusRaisesItsFieldsAndAChangedByteRaisesNothing()
        {
            using var line = new PtyLine();
            var device = line.Connect(ProtocolType.MDSM22);
            var packets = PtyLine.Collect<BasicPacket>(h => device.OnBasicPacketReceived += h);
            byte[] frame = Frames.FullStatus();

            line.Send(frame);

            BasicPacket packet = PtyLine.Next(packets);
            Assert.Equal(88, packet.Speed);
            Assert.Equal(0x15, packet.DSMEvent);
            Assert.Equal("DAVID", packet.DriverName);
            // Read as big-endian signed 32-bit: 01 E9 95 34 is 32085300, and FD ED 45 98 wraps to
            // -34781800.
            Assert.Equal(32085300, packet.Latitude);
            Assert.Equal(-34781800, packet.Longitude);
            // Year bytes 07 EA are big-endian 2026.
            Assert.Equal(new[] { 2026, 12, 13, 10, 20, 30 }, new int[] { packet.Year, packet.Month, packet.Day, packet.Hour, packet.Minute, packet.Second });

            // Speed 95 is 0x5F, the byte that ends a short status.
            frame[4] = 0x5F;
            // Recomputes the two's-complement checksum over bytes 1 to 38 so the edited frame
            // stays valid.
            frame[39] = Frames.Checksum(frame, 1, 38);
            line.Send(frame);
            Assert.Equal(0x5F, PtyLine.Next(packets).Speed);

            // Speed goes back to 88 but the checksum was made for 95, so the sum is off by 7 and
            // no packet should follow.
            frame[4] = 88;
            line.Send(frame);
            Assert.False(packets.TryTake(out _, PtyLine.Quiet));
        }

        [Fact]
        public void SnapshotPartsJoinIntoCompleteImageAndListenOnlySendsNothing()
        {
            using var line = new PtyLine();
            var device = line.Connect(ProtocolType.MDSM22);
            var parts = PtyLine.Collect<SnapshotPacket>(h => device.OnSnapshotPacketReceived += h);
            var images = PtyLine.Collect<byte[]>(h => device.OnSnapshotComplete += h);
            byte[] image = Frames.Jpeg(300);

            // A snapshot whose last part is lost on the line.
            line.Send(Frames.Snapshot(1, 2, new byte[] { 0xAA, 0xAA }));
            // Consumes the orphaned part's event so the loop sees only the new snapshot.
            PtyLine.Next(parts);
            for (int part = 1; part <= 3; part++)
            {
                line.Send(Frames.Snapshot(part, 3, image.Skip((part - 1) * 100).Take(100).ToArray()));
                Assert.Equal(part, PtyLine.Next(parts).CurrentPackageNumber);
            }
            // Passive mode: this request must write nothing and only log.
            device.RequestSnapshot();

            // Neither 0xAA byte is in the expected image, so a new part 1 must start the image
            // over.
            Assert.Equal(image, PtyLine.Next(images));
            Thread.Sleep(PtyLine.Quiet);
            // No bytes waiting on the device end shows the app wrote nothing.
            Assert.Equal(0, line.Device.BytesToRead);
            Assert.Contains(line.Logs, l => l.Contains("לא ניתן לבקש תמונות במצב האזנה"));
        }

        [Fact]
        public void ResetDropsPartialSnapshotAndBadChecksumPartRaisesNothing()
        {
            using var line = new PtyLine();
            var device = line.Connect(ProtocolType.MDSM22);
            var parts = PtyLine.Collect<SnapshotPacket>(h => device.OnSnapshotPacketReceived += h);
            var images = PtyLine.Collect<byte[]>(h => device.OnSnapshotComplete += h);

            line.Send(Frames.Snapshot(1, 2, new byte[] { 0xAA, 0xAA }));
            PtyLine.Next(parts);
            // Drops the buffered part 1, so the next part 2 of 2 alone completes an image of one
            // byte.
            device.ResetImageStream();
            line.Send(Frames.Snapshot(2, 2, new byte[] { 0x03 }));
            Assert.Equal(new byte[] { 0x03 }, PtyLine.Next(images));
            PtyLine.Next(parts);

            byte[] bad = Frames.Snapshot(1, 2, new byte[] { 0x01, 0x02 });
            // Index 11 is the first data byte; it becomes 0x41 while the checksum still covers
            // 0x01, so the part must be rejected.
            bad[11] ^= 0x40;
            line.Send(bad);
            Assert.False(parts.TryTake(out _, PtyLine.Quiet));
        }

        [Fact]
        public void EdaSinglePacketImageIsUnescaped()
        {
            using var line = new PtyLine();
            var device = line.Connect(ProtocolType.EDA);
            var packets = PtyLine.Collect<EDAPacket>(h => device.OnEDAPacketReceived += h);
            var images = PtyLine.Collect<byte[]>(h => device.OnSnapshotComplete += h);
            byte[] image = Frames.Jpeg(535);

            // The image's 10, 3C and 3E body bytes arrive escaped and must come back unescaped.
            line.Send(Frames.Eda(Frames.Escape(image)));

            Assert.Equal(image, PtyLine.Next(images));
            EDAPacket packet = PtyLine.Next(packets);
            Assert.True(packet.ContainsImage);
            Assert.False(packet.IsMultiPacketImage);
        }

        [Fact]
        public void EdaMultiPartImageIsJoinedUnescapedAndTrimmed()
        {
            using var line = new PtyLine();
            var device = line.Connect(ProtocolType.EDA);
            var packets = PtyLine.Collect<EDAPacket>(h => device.OnEDAPacketReceived += h);
            var images = PtyLine.Collect<byte[]>(h => device.OnCompleteImageReceived += h);
            byte[] image = Frames.Jpeg(400);
            // Three bytes follow FF D9 before escaping; the expected image omits them, so the
            // joined data must end at the marker.
            byte[] escaped = Frames.Escape(image.Concat(new byte[] { 0x3C, 0x10, 0x00 }).ToArray());
            // Adding one makes three slices cover every byte, the last shorter: for 900 bytes,
            // slices of 301, 301 and 298.
            int slice = escaped.Length / 3 + 1;

            void SendImage(int frame)
            {
                for (int part = 1; part <= 3; part++)
                {
                    byte[] header = Encoding.ASCII.GetBytes($"10,{frame},{part},3,");
                    line.Send(Frames.Eda(header.Concat(escaped.Skip((part - 1) * slice).Take(slice)).ToArray()));
                }
            }

            // These are the bytes active mode writes as an EDA acknowledgement; the packet count
            // below expects no EDAPacket for them.
            line.Send(new byte[] { 0x3C, 0xFF, 0xFF, 0xFF, 0x3E });
            // Frame 6 loses its part 2 on the line; its number comes round again after frame 7.
            line.Send(Frames.Eda(Encoding.ASCII.GetBytes("10,6,1,3,AAAA")));
            line.Send(Frames.Eda(Encoding.ASCII.GetBytes("10,6,3,3,AAAA")));
            SendImage(7);

            Assert.Equal(image, PtyLine.Next(images));
            PtyLine.Next(packets);
            PtyLine.Next(packets);
            for (int part = 1; part <= 3; part++)
            {
                EDAPacket packet = PtyLine.Next(packets);
                Assert.True(packet.IsMultiPacketImage);
                Assert.Equal(part, packet.ImagePartNumber);
            }
            Assert.False(packets.TryTake(out _, PtyLine.Quiet));

            // Frame number 6 comes round again; the stale AAAA parts must not be joined into its
            // image.
            SendImage(6);
            Assert.Equal(image, PtyLine.Next(images));
        }

        [Fact]
        public void ResetDropsEdaPartsSoTheyAreNotJoinedIntoTheNextImage()
        {
            using var line = new PtyLine();
            var device = line.Connect(ProtocolType.EDA);
            var packets = PtyLine.Collect<EDAPacket>(h => device.OnEDAPacketReceived += h);
            var images = PtyLine.Collect<byte[]>(h => device.OnCompleteImageReceived += h);

            line.Send(Frames.Eda(Encoding.ASCII.GetBytes("10,7,1,2,AAAA")));
            PtyLine.Next(packets);
            device.ResetImageStream();
            line.Send(Frames.Eda(Encoding.ASCII.GetBytes("10,7,2,2,BBBB")));
            PtyLine.Next(packets);

            // Part 2 of 2 arrives with its part 1 dropped, so no image is expected.
            Assert.Empty(images);
        }

        [Fact]
        public void ConnectToMissingPortFailsWithLoggedReason()
        {
            var device = new DeviceConnection("MDSM-22", true, ProtocolType.MDSM22);
            var logs = new List<string>();
            device.OnLog += logs.Add;

            Assert.False(device.Connect("/nonexistent/tty", 115200));
            Assert.False(device.IsConnected);
            // Disconnecting after a failed connect must add no log line, which Assert.Single
            // relies on.
            device.Disconnect();

            Assert.Matches("❌ שגיאה בחיבור: .+", Assert.Single(logs));
        }

        [Fact]
        public void ActiveModeAcksEachPacketAndRequestsSnapshot()
        {
            using (var line = new PtyLine())
            {
                var device = line.Connect(ProtocolType.MDSM22, passiveMode: false);
                line.Send(Frames.Snapshot(1, 2, new byte[] { 0x01 }));
                // Active mode must answer the snapshot part with this four-byte acknowledgement.
                Assert.Equal(new byte[] { 0x1A, 0x01, 0x79, 0x5D }, line.Read(4));
                device.RequestSnapshot();
                // The bytes BuildSnapshotRetransmissionRequest returns.
                Assert.Equal(new byte[] { 0x5A, 0x79, 0x42, 0x5D }, line.Read(4));
            }
            using (var line = new PtyLine())
            {
                line.Connect(ProtocolType.EDA, passiveMode: false);
                line.Send(Frames.Eda(new byte[] { 0x20, 0x21, 0x22, 0x23, 0x24, 0x25 }));
                // Active EDA must answer a packet with the five-byte acknowledgement.
                Assert.Equal(new byte[] { 0x3C, 0xFF, 0xFF, 0xFF, 0x3E }, line.Read(5));
            }
        }
    }
}
