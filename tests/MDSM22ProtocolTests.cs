/*
 * Checks MDSM22Protocol without a line: raw settings and extension frames are fed to
 * ExtractBasicPacket and their events captured, and the outgoing settings and retransmission
 * frames are built and compared byte by byte.
 */
using System.Linq;
using System.Text;
using Xunit;

namespace MDSM22_Monitor.Tests
{
    public class MDSM22ProtocolTests
    {
        [Fact]
        public void SettingsAndExtensionPacketsRaiseTheirEvents()
        {
            var protocol = new MDSM22Protocol();
            SettingsPacket settings = null;
            ExtensionPacket extension = null;
            protocol.OnSettingsReceived += p => settings = p;
            protocol.OnExtensionPacketReceived += p => extension = p;
            var frame = new byte[51];
            // Values 3, 2, 1 at bytes 4 to 6 are expected back as the drowsiness, distraction and
            // phone settings.
            new byte[] { 0x5B, 0x79, 0x54, 45, 3, 2, 1 }.CopyTo(frame, 0);
            new byte[] { 0x07, 0xEA, 12, 13 }.CopyTo(frame, 15);
            // Byte 28 holds 2, and two ten-byte driver names follow at 29 and 39.
            frame[28] = 2;
            Encoding.ASCII.GetBytes("DAVID").CopyTo(frame, 29);
            Encoding.ASCII.GetBytes("RACHEL").CopyTo(frame, 39);
            frame[49] = Frames.Checksum(frame, 1, 48);
            frame[50] = 0x5F;

            // The trailing 5B 79 starts another frame; only the first 51 bytes must come back.
            Assert.Equal(frame, protocol.ExtractBasicPacket(frame.Concat(new byte[] { 0x5B, 0x79 }).ToArray()));
            Assert.Equal(new[] { 3, 2, 1 }, new int[] { settings.DrowsinessSetting, settings.DistractionSetting, settings.PhoneSetting });
            Assert.Equal(new[] { 2026, 12, 13 }, new int[] { settings.Year, settings.Month, settings.Day });
            Assert.Equal(new[] { "DAVID", "RACHEL" }, settings.DriverNames);

            // 00 03 precedes the three data bytes the test expects as Data; byte 8 is filled with
            // the checksum next.
            byte[] extensionFrame = { 0x5B, 0x79, 0x50, 0x00, 0x03, 0x0A, 0x0B, 0x0C, 0x00, 0x5F };
            extensionFrame[8] = Frames.Checksum(extensionFrame, 1, 7);
            Assert.Equal(extensionFrame, protocol.ExtractBasicPacket(extensionFrame));
            Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C }, extension.Data);
        }

        [Fact]
        public void BuildsSettingsAndRetransmissionPackets()
        {
            var protocol = new MDSM22Protocol();
            var settings = new DeviceSettings
            {
                DrowsinessSetting = 1, DistractionSetting = 2, PhoneSetting = 3, SmokingSetting = 4,
                YawningSetting = 5, KmMileSeatBelt = 6, VolumeLevel = 7, WorkingSpeed = 8,
                DVRSetting1 = 9, DVRSetting2 = 10, MiscellaneousSetting = 11, Reboot = 12,
                EtcOption = 20, SnapshotRequest = 21, WorkingSpeedDrowsiness = 22, WorkingSpeedDistraction = 23,
                WorkingSpeedYawning = 24, WorkingSpeedPhone = 25, WorkingSpeedSmoking = 26
            };

            byte[] packet = protocol.BuildSettingsPacket(settings);

            Assert.Equal(32, packet.Length);
            // Header 51 79 42 4A, then bytes 4 to 15 hold the twelve settings from
            // DrowsinessSetting to Reboot in order.
            Assert.Equal(new byte[] { 0x51, 0x79, 0x42, 0x4A }, packet.Take(4));
            Assert.Equal(Enumerable.Range(1, 12).Select(i => (byte)i), packet.Skip(4).Take(12));
            // Bytes 16 to 22 are not checked; 23 to 29 hold EtcOption through WorkingSpeedSmoking.
            Assert.Equal(Enumerable.Range(20, 7).Select(i => (byte)i), packet.Skip(23).Take(7));
            // Two's-complement checksum over bytes 1 to 29.
            Assert.Equal(Frames.Checksum(packet, 1, 29), packet[30]);
            Assert.Equal(0x5F, packet[31]);
            Assert.Equal(new byte[] { 0x5A, 0x79, 0x42, 0x5D }, protocol.BuildSnapshotRetransmissionRequest());
        }
    }
}
