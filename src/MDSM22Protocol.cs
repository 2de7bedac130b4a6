/*
 * Recognizes, checks and decodes framed byte packets from a device, and builds the frames sent
 * back to it. A caller passes ExtractBasicPacket or ExtractSnapshotPacket a buffer whose first
 * byte should open a frame. Each method checks STX, TYPE1, TYPE2, the length, the ETX and a
 * two's-complement checksum, then calls a private Parse method that fills a packet object and
 * raises the matching event before the raw frame bytes are returned. A null result means no
 * complete valid frame starts at index 0, whether bytes are still missing or wrong.
 * BuildSettingsPacket and BuildSnapshotRetransmissionRequest build outgoing frames from the same
 * constants, and the plain classes at the end carry the decoded fields.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MDSM22_Monitor
{
    /// <summary>
    /// The class keeps no receive buffer and no parse state; its only state is the event
    /// subscriptions. Each Extract call judges just the array it is given and never changes it, and
    /// the Length of the returned array tells how many leading bytes the frame took.
    /// </summary>
    public class MDSM22Protocol
    {
        // Packet structure: [STX: 1byte] [Type1: 1byte] [Type2: 1byte] [Data_Len: 1byte] [Data: variable] [Checksum: 1byte] [ETX: 1byte]

        // Packet identifiers
        // Device sends 0x5B (Basic/Alarm), 0x5A (Snapshot)
        private const byte STX_BASIC = 0x5B; // Basic/Alarm packet from device
        private const byte STX_SNAPSHOT = 0x5A; // Snapshot packet from device
        private const byte STX_INPUT = 0x51; // Input/Command packet (we send this)
        /// <summary>
        /// This ETX closes basic, short status, settings and extension frames, and the settings
        /// frame built here; only snapshot traffic uses ETX_SNAPSHOT.
        /// </summary>
        private const byte ETX_BASIC = 0x5F; // ETX for basic packets
        private const byte ETX_SNAPSHOT = 0x5D; // ETX for snapshot packets

        private const byte TYPE1 = 0x79; // Device type/ID
        private const byte TYPE2_BASIC = 0x42; // 'B' - Basic packet type (also 0x41 'A' for status packets)
        private const byte TYPE2_BASIC_ALT = 0x41; // 'A' - Alarm packet type
        private const byte TYPE2_SNAPSHOT = 0x02; // Snapshot packet type
        private const byte TYPE2_SETTINGS = 0x54; // 'T' - Settings packet type (for incoming settings from device)
        private const byte TYPE2_EXTENSION = 0x50; // 'P' - Extension packet type

        // Callback events for parsed packets
        public event Action<BasicPacket> OnBasicPacketReceived;
        /// <summary>
        /// Like OnBasicPacketReceived, each event is raised synchronously inside the Extract call
        /// that validated the frame, so handlers run before that call returns. An exception thrown
        /// by a handler is caught by the Parse method's try, logged as a parse error, and the frame
        /// is still returned.
        /// </summary>
        public event Action<SnapshotPacket> OnSnapshotPacketReceived;
        public event Action<SettingsPacket> OnSettingsReceived;
        public event Action<ExtensionPacket> OnExtensionPacketReceived;

        /// <summary>
        /// Extract and parse basic packet from buffer
        /// </summary>
        public byte[] ExtractBasicPacket(byte[] buffer)
        {
            // Five bytes is the smallest frame, the short status one. The buffer must not be null,
            // and the frame must begin at index 0, because no later STX is searched for.
            if (buffer.Length < 5)
            {
                Console.WriteLine($"[DEBUG] Buffer too small: {buffer.Length} bytes");
                return null;
            }

            // Check STX
            if (buffer[0] != STX_BASIC)
            {
                Console.WriteLine($"[DEBUG] Wrong STX: 0x{buffer[0]:X2}, expected 0x{STX_BASIC:X2}");
                return null;
            }

            // Check TYPE1
            if (buffer[1] != TYPE1)
            {
                Console.WriteLine($"[DEBUG] Wrong TYPE1: 0x{buffer[1]:X2}, expected 0x{TYPE1:X2}");
                return null;
            }

            // Check TYPE2 - 0x42 for basic, 0x41 for short status
            byte type2 = buffer[2];
            Console.WriteLine($"[DEBUG] TYPE2: 0x{type2:X2}");

            // TYPE2 chooses the framing. 'B' and 'A' use a length byte offset by 0x30 and may also
            // be 5-byte short frames, 'T' uses a raw length byte and 'P' a two-byte size. Any
            // other value returns null.
            if (type2 == TYPE2_BASIC || type2 == TYPE2_BASIC_ALT)
            {
                Console.WriteLine("[DEBUG] Basic packet detected");

                // SHORT STATUS PACKET HANDLING
                // Pattern: 5B 79 41 81 5F (5 bytes total)
                // A full packet whose speed byte is 0x5F also has 0x5F at index 4, so it is taken
                // as short only when the buffer does not already hold a whole valid full frame.
                int fullLength = 6 + (byte)(buffer[3] - 0x30);
                // The (byte) cast above wraps length bytes below 0x30, so 0x04 gives 6 + 212 = 218
                // rather than a negative length. && short-circuits, so the ETX and checksum
                // indexes are read only once the buffer is long enough. Example: for 5B 79 41 81
                // 5F, fullLength is 6 + 0x51 = 87, a 5-byte buffer cannot hold that, and the short
                // path below is taken.
                bool isFullFrame = buffer.Length >= fullLength && buffer[fullLength - 1] == ETX_BASIC &&
                                   VerifyChecksum(buffer, 1, fullLength - 3, buffer[fullLength - 2]);
                // Because isFullFrame stays false until every byte of a full frame is present, a
                // partly received full frame whose byte 4 is 0x5F is also taken as short here.
                if (buffer.Length >= 5 && buffer[4] == ETX_BASIC && !isFullFrame)
                {
                    Console.WriteLine("[DEBUG] Short status packet (5 bytes)");

                    byte statusByte = buffer[3];
                    Console.WriteLine($"[DEBUG] Status: 0x{statusByte:X2}");

                    // The status byte is reported through OnBasicPacketReceived before the five
                    // bytes are returned.
                    ParseShortStatusPacket(statusByte);

                    // Remove from buffer (5 bytes)
                    byte[] shortPacket = new byte[5];
                    Array.Copy(buffer, 0, shortPacket, 0, 5);
                    return shortPacket;
                }

                // FULL BASIC PACKET HANDLING
                // Type2 is: 0x42 ('B') or 0x41 ('A')

                // Length check
                if (buffer.Length < 5)
                {
                    Console.WriteLine($"[DEBUG] Need at least 5 bytes, have {buffer.Length}");
                    return null;
                }

                // The wire byte is the data length plus 0x30. So 0x3A means 10 data bytes, and
                // 0x4A, which BuildSettingsPacket sends, means 26.
                byte dataLength = (byte)(buffer[3] - 0x30);

                Console.WriteLine($"[DEBUG] Full basic packet - data length byte: 0x{buffer[3]:X2}, decoded: {dataLength}");

                // Sanity check
                if (dataLength < 0 || dataLength > 100)
                {
                    // dataLength is a byte, so this branch covers decoded values 101 to 255, that
                    // is, length bytes below 0x30 or above 0x94. It returns the first 5 bytes
                    // without raising any event when index 4 is ETX, and null otherwise.
                    Console.WriteLine($"[DEBUG] Invalid data length: {dataLength}, treating as short packet");
                    if (buffer.Length >= 5 && buffer[4] == ETX_BASIC)
                    {
                        byte[] shortPacket = new byte[5];
                        Array.Copy(buffer, 0, shortPacket, 0, 5);
                        return shortPacket;
                    }
                    return null;
                }

                // The frame is STX, TYPE1, TYPE2, length byte, then the data, the checksum and the
                // ETX. With 10 data bytes that gives 6 + 10 = 16 bytes, ETX at index 15 and
                // checksum at index 14.
                int totalLength = 6 + dataLength;

                // Null here means more bytes are needed. A wrong ETX or checksum below returns the
                // same null, so the result alone does not tell the two cases apart.
                if (buffer.Length < totalLength)
                {
                    Console.WriteLine($"[DEBUG] Need {totalLength} bytes, have {buffer.Length}");
                    return null;
                }

                // Check ETX
                if (buffer[totalLength - 1] != ETX_BASIC)
                {
                    Console.WriteLine($"[DEBUG] Wrong ETX: 0x{buffer[totalLength - 1]:X2}, expected 0x{ETX_BASIC:X2}");
                    return null;
                }

                // Verify checksum
                if (!VerifyChecksum(buffer, 1, totalLength - 3, buffer[totalLength - 2]))
                {
                    Console.WriteLine("[DEBUG] Checksum failed!");
                    return null;
                }

                // Reaching here means the length, the ETX and the checksum all agree. The checksum
                // range is TYPE1 through the last data byte: with 16 bytes, indexes 1 to 13 plus
                // the byte at index 14 sum to 0 modulo 256.
                Console.WriteLine("[DEBUG] ✅ Valid full basic packet found!");

                // Parse packet
                ParseBasicPacket(buffer, dataLength);

                // Remove from buffer
                byte[] packet = new byte[totalLength];
                // The copy is returned, not the input, so its Length is the number of leading
                // bytes this frame used.
                Array.Copy(buffer, 0, packet, 0, totalLength);
                return packet;
            }
            else if (type2 == TYPE2_SETTINGS)
            {
                // Settings packet - verify STX, TYPE1, TYPE2 are already verified
                byte dataLen = buffer[3];
                Console.WriteLine($"[DEBUG] Settings packet - data length: {dataLen}");
                // Unlike 'B' and 'A' frames, the settings length byte is used as is, with no 0x30
                // offset. Example: 0x19 gives 6 + 25 = 31 bytes, the checksum at index 29 and the
                // basic ETX at index 30.
                int totalLen = 6 + dataLen;

                if (buffer.Length < totalLen)
                {
                    return null; // Incomplete
                }

                // Verify ETX
                if (buffer[totalLen - 1] != ETX_BASIC)
                {
                    return null;
                }

                // Verify checksum
                if (!VerifyChecksum(buffer, 1, totalLen - 3, buffer[totalLen - 2]))
                {
                    return null;
                }

                // ParseSettingsPacket reads fixed offsets up to index 28, plus the driver names,
                // without regard to dataLen. If the buffer ends before those offsets, the
                // exception is caught inside and no event fires, but the frame is still returned.
                ParseSettingsPacket(buffer, dataLen);
                byte[] packet = new byte[totalLen];
                Array.Copy(buffer, 0, packet, 0, totalLen);
                return packet;
            }
            else if (type2 == TYPE2_EXTENSION)
            {
                // Extension packet
                if (buffer.Length < 7)
                {
                    return null;
                }

                // The size is big-endian at indexes 3 and 4, so 00 03 gives 3. The frame is 5
                // header bytes, the data, the checksum and the ETX: 3 data bytes sit at indexes 5
                // to 7, the checksum at 8 and the ETX at 9.
                int extSize = (buffer[3] << 8) | buffer[4];
                Console.WriteLine($"[DEBUG] Extension packet - size: {extSize}");
                int totalLen = 7 + extSize;

                if (buffer.Length < totalLen)
                {
                    return null;
                }

                if (buffer[totalLen - 1] != ETX_BASIC)
                {
                    return null;
                }

                // For this frame type the checksum covers TYPE1, TYPE2, both size bytes and the
                // data.
                if (!VerifyChecksum(buffer, 1, totalLen - 3, buffer[totalLen - 2]))
                {
                    return null;
                }

                ParseExtensionPacket(buffer, extSize);
                byte[] packet = new byte[totalLen];
                Array.Copy(buffer, 0, packet, 0, totalLen);
                return packet;
            }

            // STX and TYPE1 matched, but TYPE2 is none of the four handled values. The caller gets
            // the same null as for an incomplete frame.
            Console.WriteLine($"[DEBUG] Unknown packet type: 0x{type2:X2}");
            return null;
        }

        /// <summary>
        /// Extract snapshot packet (STX 0x5A)
        /// </summary>
        public byte[] ExtractSnapshotPacket(byte[] buffer)
        {
            Console.WriteLine($"[DEBUG] ExtractSnapshotPacket called with buffer size: {buffer.Length}");

            // Twelve bytes is enough to read the 11-byte header. The positions of the checksum and
            // ETX are known only after the size at indexes 5 and 6 is read.
            if (buffer.Length < 12)
            {
                Console.WriteLine($"[DEBUG] ❌ Snapshot buffer too small: {buffer.Length} bytes (need at least 12)");
                return null;
            }

            // Check STX
            if (buffer[0] != STX_SNAPSHOT)
            {
                Console.WriteLine($"[DEBUG] ❌ Wrong Snapshot STX: 0x{buffer[0]:X2} (expected 0x5A)");
                return null;
            }

            // Check TYPE1
            if (buffer[1] != TYPE1)
            {
                Console.WriteLine($"[DEBUG] ❌ Wrong Snapshot TYPE1: 0x{buffer[1]:X2} (expected 0x79)");
                return null;
            }

            // Check snapshot TYPE2
            if (buffer[2] != TYPE2_SNAPSHOT)
            {
                Console.WriteLine($"[DEBUG] ❌ Wrong Snapshot TYPE2: 0x{buffer[2]:X2} (expected 0x02)");
                return null;
            }

            // Extract header fields
            byte sendingDataFormat = buffer[3];
            byte getPicturePackage = buffer[4];
            // The size is big-endian, so 02 00 means this chunk carries 512 bytes of image data.
            int currentPackageDataSize = (buffer[5] << 8) | buffer[6];

            Console.WriteLine($"[DEBUG] Snapshot header OK: format={sendingDataFormat}, pkg_type={getPicturePackage}, data_size={currentPackageDataSize}");

            // Calculate expected packet size
            // Header: STX(1) + TYPE1(1) + TYPE2(1) + format(1) + pkg_type(1) + size(2) + pkg_num(1) + total_size(2) + total_pkg(1) = 11 bytes
            // Data: currentPackageDataSize bytes
            // Trailer: checksum(1) + ETX(1) = 2 bytes
            // Total: 11 + currentPackageDataSize + 2
            int expectedPacketSize = 11 + currentPackageDataSize + 2;

            Console.WriteLine($"[DEBUG] Expected packet size: {expectedPacketSize} bytes (11 header + {currentPackageDataSize} data + 2 checksum+ETX)");

            // With 512 data bytes the frame is 525 bytes long, with the checksum at index 523 and
            // the ETX at index 524.
            if (buffer.Length < expectedPacketSize)
            {
                Console.WriteLine($"[DEBUG] ⏳ Snapshot incomplete: need {expectedPacketSize} bytes, have {buffer.Length} (missing {expectedPacketSize - buffer.Length})");
                return null;
            }

            Console.WriteLine("[DEBUG] ✅ Buffer has enough bytes! Validating packet...");

            // Verify ETX at end
            int etxPosition = expectedPacketSize - 1;
            // Snapshot frames end with 0x5D, not the basic ETX, so a basic-style ending fails
            // here.
            if (buffer[etxPosition] != ETX_SNAPSHOT)
            {
                Console.WriteLine($"[DEBUG] ❌ Wrong Snapshot ETX at position {etxPosition}: 0x{buffer[etxPosition]:X2} (expected 0x5D)");
                return null;
            }

            // Verify checksum: covers the image data only
            byte calculatedChecksum = CalculateChecksum(buffer, 11, 11 + currentPackageDataSize - 1);
            // Unlike basic frames, header bytes 1 to 10 are not summed; only indexes 11 through 10
            // + size are. With size 0 the loop runs no times and the expected checksum is 0.
            byte receivedChecksum = buffer[expectedPacketSize - 2];

            if (calculatedChecksum != receivedChecksum)
            {
                Console.WriteLine($"[DEBUG] ❌ Snapshot checksum failed! calculated=0x{calculatedChecksum:X2}, received=0x{receivedChecksum:X2}");
                return null;
            }

            Console.WriteLine($"[DEBUG] ✅ Checksum OK (0x{calculatedChecksum:X2})");

            // Packet is valid!
            Console.WriteLine($"[DEBUG] ✅✅✅ Valid snapshot packet found! Total {expectedPacketSize} bytes");

            // Parse and extract the complete packet
            ParseSnapshotPacket(buffer, currentPackageDataSize);

            // Extract exactly expectedPacketSize bytes from the buffer
            byte[] packet = new byte[expectedPacketSize];
            // The buffer is not modified, so any bytes after expectedPacketSize, such as the next
            // chunk, stay where they are.
            Array.Copy(buffer, 0, packet, 0, expectedPacketSize);
            return packet;
        }

        /// <summary>
        /// Parse SHORT STATUS packet (5 bytes only)
        /// Pattern: [STX] [Type1] [Type2: 0x41] [Status] [ETX]
        /// Example: 5B 79 41 81 5F or 5B 79 41 04 5F
        /// </summary>
        private void ParseShortStatusPacket(byte statusByte)
        {
            // This method is called only from the short path of ExtractBasicPacket. The try also
            // catches exceptions from event handlers, which are logged as parse errors.
            try
            {
                Console.WriteLine($"[DEBUG] ParseShortStatusPacket: status=0x{statusByte:X2}");

                // Status byte meanings:
                // 0x01 = Normal/Active status
                // 0x04 = Event/Alert detected
                // 0x80 = Status update
                // other = Custom status

                string interpretedStatus = DecodeStatusByte(statusByte);

                // Create a minimal basic packet with status info
                BasicPacket packet = new BasicPacket
                {
                    Speed = 0,                           // Unknown from short packet
                    DSMEvent = statusByte,               // Store status as event
                    DriverName = "",                     // Unknown
                    RecordStatus = 0,                    // Unknown
                    GPSStatus = 0,                       // Unknown
                    Latitude = 0,                        // Unknown
                    Longitude = 0,                       // Unknown
                    Year = 0, Month = 0, Day = 0,       // Unknown
                    Hour = 0, Minute = 0, Second = 0,   // Unknown
                    GSensorEvent = 0,                    // Unknown
                    Model = 0,                           // Unknown
                    ErrorCode = 0
                };

                // BasicPacket has no field that marks a short report. Subscribers receive the
                // status byte in DSMEvent, with every other field zero or empty.
                OnBasicPacketReceived?.Invoke(packet);
                Console.WriteLine($"[DEBUG] Short status packet parsed: status=0x{statusByte:X2} ({interpretedStatus})");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[DEBUG] Error parsing short status: {ex.Message}");
            }
        }

        /// <summary>
        /// Maps three known status values to labels and any other value to its hex form, so 0x81
        /// gives "Unknown (0x81)". The label is used only in the log line.
        /// </summary>
        private string DecodeStatusByte(byte status)
        {
            if (status == 0x01)
            {
                return "Normal/Active";
            }
            if (status == 0x04)
            {
                return "Event Detected";
            }
            if (status == 0x80)
            {
                return "Status Update";
            }
            return $"Unknown (0x{status:X2})";
        }

        /// <summary>
        /// Parse FULL BASIC packet with all data fields.
        /// </summary>
        private void ParseBasicPacket(byte[] buffer, int dataLength)
        {
            // Offsets are fixed from index 0, dataLength is not consulted, and indexes 5 to 7 are
            // skipped. A buffer shorter than 39 bytes throws inside the try; the exception is
            // logged and no event is raised.
            try
            {
                // Latitude and longitude reverse their four bytes so that BitConverter on a
                // little-endian machine reads them most significant byte first: 00 00 01 00 gives
                // 256. The year is big-endian too, so 01 02 gives 258. The driver name is ten
                // ASCII bytes with trailing NULs trimmed.
                BasicPacket packet = new BasicPacket
                {
                    Speed = buffer[4],
                    DSMEvent = buffer[8],
                    // Driver name at [9-18] (10 bytes)
                    DriverName = Encoding.ASCII.GetString(buffer, 9, 10).TrimEnd('\0'),
                    RecordStatus = buffer[19],
                    GPSStatus = buffer[20],
                    // Latitude: 4 bytes BIG-ENDIAN
                    Latitude = BitConverter.ToInt32(new byte[] { buffer[24], buffer[23], buffer[22], buffer[21] }, 0),
                    // Longitude: 4 bytes BIG-ENDIAN
                    Longitude = BitConverter.ToInt32(new byte[] { buffer[28], buffer[27], buffer[26], buffer[25] }, 0),
                    ErrorCode = buffer[29],
                    Year = (ushort)((buffer[30] << 8) | buffer[31]),
                    Month = buffer[32],
                    Day = buffer[33],
                    Hour = buffer[34],
                    Minute = buffer[35],
                    Second = buffer[36],
                    // Offset [37] = G-SENSOR EVENT TYPE
                    // Offset [38] = MODEL TYPE
                    GSensorEvent = buffer[37],
                    Model = buffer[38]
                };

                OnBasicPacketReceived?.Invoke(packet);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error parsing basic packet: {ex.Message}");
            }
        }

        /// <summary>
        /// Parse snapshot packet
        /// </summary>
        private void ParseSnapshotPacket(byte[] buffer, int dataSize)
        {
            // Re-reads the header from the indexes ExtractSnapshotPacket already checked and
            // copies dataSize bytes from index 11 into a new ImageData array. The event therefore
            // carries its own image bytes, apart from the caller's buffer. DriverName is left
            // unset.
            try
            {
                SnapshotPacket packet = new SnapshotPacket
                {
                    SendingDataFormat = buffer[3],
                    GetPicturePackage = buffer[4],
                    CurrentPackageDataSize = (ushort)((buffer[5] << 8) | buffer[6]),
                    CurrentPackageNumber = buffer[7],
                    TotalPictureSize = (ushort)((buffer[8] << 8) | buffer[9]),
                    TotalPackages = buffer[10],
                    ImageData = new byte[dataSize]
                };

                Array.Copy(buffer, 11, packet.ImageData, 0, dataSize);

                OnSnapshotPacketReceived?.Invoke(packet);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error parsing snapshot packet: {ex.Message}");
            }
        }

        /// <summary>
        /// Parse settings packet
        /// </summary>
        private void ParseSettingsPacket(byte[] buffer, int dataLength)
        {
            // The incoming layout matches the outgoing one in BuildSettingsPacket only up to index
            // 14. From index 15 on, this frame carries the year, while the outgoing frame carries
            // Reboot there and the date one byte later.
            try
            {
                SettingsPacket packet = new SettingsPacket
                {
                    DrowsinessSetting = buffer[4],
                    DistractionSetting = buffer[5],
                    PhoneSetting = buffer[6],
                    SmokingSetting = buffer[7],
                    YawningSetting = buffer[8],
                    KmMileSeatBelt = buffer[9],
                    SoundLevel = buffer[10],
                    WorkingSpeed = buffer[11],
                    DVRSetting1 = buffer[12],
                    DVRSetting2 = buffer[13],
                    MiscellaneousSetting = buffer[14],
                    Year = (ushort)((buffer[15] << 8) | buffer[16]),
                    Month = buffer[17],
                    Day = buffer[18],
                    Hour = buffer[19],
                    Minute = buffer[20],
                    Second = buffer[21],
                    MainFwVersionMajor = buffer[22],
                    MainFwVersionMinor = buffer[23],
                    MainFwVersionBuild = buffer[24],
                    McuFwVersionMajor = buffer[25],
                    McuFwVersionMinor = buffer[26],
                    EtcOption = buffer[27],
                    NumberOfDriverID = buffer[28]
                };

                // Extract driver names (10 bytes each, at most 20)
                int offset = 29;
                packet.DriverNames = new List<string>();
                // Names are read 10 bytes apiece from index 29 and capped at 20 whatever
                // NumberOfDriverID says; for example, 3 IDs read indexes 29 to 58. If the buffer
                // ends early, the exception drops the whole packet and no event fires.
                for (int i = 0; i < packet.NumberOfDriverID && i < 20; i++)
                {
                    string name = Encoding.ASCII.GetString(buffer, offset + (i * 10), 10).TrimEnd('\0');
                    packet.DriverNames.Add(name);
                }

                OnSettingsReceived?.Invoke(packet);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error parsing settings packet: {ex.Message}");
            }
        }

        /// <summary>
        /// Parse extension packet
        /// </summary>
        private void ParseExtensionPacket(byte[] buffer, int size)
        {
            // Data starts at index 5, right after the two size bytes. Exactly size bytes are
            // copied into a new array, so Data.Length equals Size.
            try
            {
                ExtensionPacket packet = new ExtensionPacket
                {
                    Size = (ushort)size,
                    Data = new byte[size]
                };

                Array.Copy(buffer, 5, packet.Data, 0, size);

                OnExtensionPacketReceived?.Invoke(packet);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error parsing extension packet: {ex.Message}");
            }
        }

        /// <summary>
        /// Verify packet checksum
        /// </summary>
        private bool VerifyChecksum(byte[] buffer, int startIdx, int endIdx, byte receivedChecksum)
        {
            // Both bounds are inclusive, as in CalculateChecksum.
            return CalculateChecksum(buffer, startIdx, endIdx) == receivedChecksum;
        }

        /// <summary>
        /// Calculate checksum: two's complement of sum of bytes
        /// </summary>
        private byte CalculateChecksum(byte[] buffer, int startIdx, int endIdx)
        {
            // sum is a byte, so in the default unchecked context it wraps modulo 256. Example: 79
            // 42 3A sum to 0xF5, and the result is 0x0B, so the covered bytes plus the checksum
            // total 0 modulo 256.
            byte sum = 0;
            // endIdx is inclusive. If endIdx is below startIdx, nothing is summed and the result
            // is 0.
            for (int i = startIdx; i <= endIdx; i++)
            {
                sum += buffer[i];
            }
            // Two's complement: ~sum + 1
            return (byte)(~sum + 1);
        }

        /// <summary>
        /// Build settings packet to send to device
        /// </summary>
        public byte[] BuildSettingsPacket(DeviceSettings settings)
        {
            // Produces a 32-byte frame: 4 header bytes, 26 data bytes, the checksum and the ETX.
            // Index 3 is 0x4A, the length-plus-0x30 encoding that ExtractBasicPacket decodes as
            // 26.
            List<byte> packet = new List<byte>();

            packet.Add(STX_INPUT); // 0x51
            packet.Add(TYPE1);
            packet.Add(TYPE2_BASIC);
            packet.Add(0x4A); // Data length

            // Settings data (12 bytes)
            packet.Add(settings.DrowsinessSetting);
            packet.Add(settings.DistractionSetting);
            packet.Add(settings.PhoneSetting);
            packet.Add(settings.SmokingSetting);
            packet.Add(settings.YawningSetting);
            packet.Add(settings.KmMileSeatBelt);
            packet.Add(settings.VolumeLevel);
            packet.Add(settings.WorkingSpeed);
            packet.Add(settings.DVRSetting1);
            packet.Add(settings.DVRSetting2);
            packet.Add(settings.MiscellaneousSetting);
            // Reboot sits at index 15, where an incoming settings frame has the year's high byte,
            // so the outgoing and incoming layouts diverge from here.
            packet.Add(settings.Reboot);

            // Server date/time (7 bytes: YY(2 bytes), MM, DD, HH, MM, SS)
            DateTime now = DateTime.UtcNow;
            // The device clock is set from UTC, with the year's high byte first, matching how
            // incoming years are read.
            packet.Add((byte)(now.Year >> 8));
            packet.Add((byte)(now.Year & 0xFF));
            packet.Add((byte)now.Month);
            packet.Add((byte)now.Day);
            packet.Add((byte)now.Hour);
            packet.Add((byte)now.Minute);
            packet.Add((byte)now.Second);

            // Extra settings
            packet.Add(settings.EtcOption);
            packet.Add(settings.SnapshotRequest);
            packet.Add(settings.WorkingSpeedDrowsiness);
            packet.Add(settings.WorkingSpeedDistraction);
            packet.Add(settings.WorkingSpeedYawning);
            packet.Add(settings.WorkingSpeedPhone);
            packet.Add(settings.WorkingSpeedSmoking);

            // Calculate checksum from TYPE1 to end of data
            byte checksum = CalculateChecksum(packet.ToArray(), 1, packet.Count - 1);
            // The checksum was computed over indexes 1 to 29, TYPE1 through WorkingSpeedSmoking,
            // before the checksum and ETX were appended. Adding data bytes also requires raising
            // the 0x4A length byte to match.
            packet.Add(checksum);
            packet.Add(ETX_BASIC);

            return packet.ToArray();
        }

        /// <summary>
        /// Build snapshot retransmission request
        /// </summary>
        public byte[] BuildSnapshotRetransmissionRequest()
        {
            // Four bytes in all, with no length, data or checksum. It uses the snapshot STX and
            // ETX with 0x42 as TYPE2.
            return new byte[] { STX_SNAPSHOT, TYPE1, TYPE2_BASIC, ETX_SNAPSHOT };
        }
    }

    #region Packet Structures

    /// <summary>
    /// Filled either from fixed offsets of a full frame or, for a short status frame, with only
    /// DSMEvent set to the status byte and every other field zero or empty.
    /// </summary>
    public class BasicPacket
    {
        public byte Speed { get; set; }
        public byte DSMEvent { get; set; }
        public string DriverName { get; set; }
        public byte RecordStatus { get; set; }
        public byte GPSStatus { get; set; }
        /// <summary>
        /// This is the raw signed value decoded from four big-endian bytes; no scaling to degrees
        /// is done here.
        /// </summary>
        public int Latitude { get; set; }
        public int Longitude { get; set; }
        public byte ErrorCode { get; set; }
        public ushort Year { get; set; }
        public byte Month { get; set; }
        public byte Day { get; set; }
        public byte Hour { get; set; }
        public byte Minute { get; set; }
        public byte Second { get; set; }
        public byte GSensorEvent { get; set; }
        public byte Model { get; set; }
    }

    /// <summary>
    /// Holds one chunk of an image. CurrentPackageNumber and TotalPackages come straight from the
    /// header, and no chunks are joined here.
    /// </summary>
    public class SnapshotPacket
    {
        public byte SendingDataFormat { get; set; }
        public byte GetPicturePackage { get; set; }
        /// <summary>
        /// This equals ImageData.Length, since the parser sizes the array from the same header
        /// field.
        /// </summary>
        public ushort CurrentPackageDataSize { get; set; }
        public byte CurrentPackageNumber { get; set; }
        public ushort TotalPictureSize { get; set; }
        public byte TotalPackages { get; set; }
        public byte[] ImageData { get; set; }
        /// <summary>
        /// The parser never sets this property, so it stays null in packets raised by
        /// OnSnapshotPacketReceived.
        /// </summary>
        public string DriverName { get; set; }
    }

    /// <summary>
    /// Decoded from a 'T' frame. Its fields follow the incoming byte order, which matches
    /// DeviceSettings only up to MiscellaneousSetting.
    /// </summary>
    public class SettingsPacket
    {
        public byte DrowsinessSetting { get; set; }
        public byte DistractionSetting { get; set; }
        public byte PhoneSetting { get; set; }
        public byte SmokingSetting { get; set; }
        public byte YawningSetting { get; set; }
        public byte KmMileSeatBelt { get; set; }
        public byte SoundLevel { get; set; }
        public byte WorkingSpeed { get; set; }
        public byte DVRSetting1 { get; set; }
        public byte DVRSetting2 { get; set; }
        public byte MiscellaneousSetting { get; set; }
        public ushort Year { get; set; }
        public byte Month { get; set; }
        public byte Day { get; set; }
        public byte Hour { get; set; }
        public byte Minute { get; set; }
        public byte Second { get; set; }
        public byte MainFwVersionMajor { get; set; }
        public byte MainFwVersionMinor { get; set; }
        public byte MainFwVersionBuild { get; set; }
        public byte McuFwVersionMajor { get; set; }
        public byte McuFwVersionMinor { get; set; }
        public byte EtcOption { get; set; }
        public byte NumberOfDriverID { get; set; }
        /// <summary>
        /// Holds at most 20 names, fewer if NumberOfDriverID is smaller. Each name is 10 ASCII
        /// bytes with trailing NULs trimmed.
        /// </summary>
        public List<string> DriverNames { get; set; }
    }

    /// <summary>
    /// Data holds the bytes between the two size bytes and the checksum, and Size is that count.
    /// </summary>
    public class ExtensionPacket
    {
        public ushort Size { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// BuildSettingsPacket writes these properties in a fixed order, with the UTC date inserted
    /// after Reboot. Reordering the writes changes the wire layout the device reads.
    /// </summary>
    public class DeviceSettings
    {
        public byte DrowsinessSetting { get; set; }
        public byte DistractionSetting { get; set; }
        public byte PhoneSetting { get; set; }
        public byte SmokingSetting { get; set; }
        public byte YawningSetting { get; set; }
        public byte KmMileSeatBelt { get; set; }
        /// <summary>
        /// This is written at data index 10, the same position an incoming settings frame uses for
        /// SoundLevel.
        /// </summary>
        public byte VolumeLevel { get; set; }
        public byte WorkingSpeed { get; set; }
        public byte DVRSetting1 { get; set; }
        public byte DVRSetting2 { get; set; }
        public byte MiscellaneousSetting { get; set; }
        public byte Reboot { get; set; }
        public byte EtcOption { get; set; }
        public byte SnapshotRequest { get; set; }
        public byte WorkingSpeedDrowsiness { get; set; }
        public byte WorkingSpeedDistraction { get; set; }
        public byte WorkingSpeedYawning { get; set; }
        public byte WorkingSpeedPhone { get; set; }
        public byte WorkingSpeedSmoking { get; set; }
    }

    #endregion
}
