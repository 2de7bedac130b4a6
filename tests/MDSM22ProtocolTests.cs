using System.Linq;
using Xunit;

namespace MDSM22_Monitor.Tests
{
    public class MDSM22ProtocolTests
    {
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
            Assert.Equal(new byte[] { 0x51, 0x79, 0x42, 0x4A }, packet.Take(4));
            Assert.Equal(Enumerable.Range(1, 12).Select(i => (byte)i), packet.Skip(4).Take(12));
            Assert.Equal(Enumerable.Range(20, 7).Select(i => (byte)i), packet.Skip(23).Take(7));
            Assert.Equal(Frames.Checksum(packet, 1, 29), packet[30]);
            Assert.Equal(0x5F, packet[31]);
            Assert.Equal(new byte[] { 0x5A, 0x79, 0x42, 0x5D }, protocol.BuildSnapshotRetransmissionRequest());
        }
    }
}
