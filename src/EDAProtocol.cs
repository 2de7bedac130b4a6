using System;
using System.Collections.Generic;
using System.Linq;

namespace MDSM22_Monitor
{
    /// <summary>
    /// Multi-packet image header information for EDA protocol
    /// </summary>
    public class MultiPacketImageInfo
    {
        public int FrameNumber { get; set; }
        public int PartNumber { get; set; }
        public int TotalParts { get; set; }
        public int HeaderLength { get; set; }
    }

    /// <summary>
    /// Protocol handler for EDA cameras
    ///
    /// Protocol Specifications:
    /// - STX: 0x3C (<) - Start of packet
    /// - ETX: 0x3E (>) - End of packet
    /// - ACK: 3C FF FF FF 3E (response from camera)
    /// </summary>
    public class EDAProtocol
    {
        private const byte STX = 0x3C; // <
        private const byte ETX = 0x3E; // >

        // Image buffering for multi-packet images (frame number -> part number -> data)
        private Dictionary<int, Dictionary<int, byte[]>> imageBuffers = new Dictionary<int, Dictionary<int, byte[]>>();

        public event Action<EDAPacket> OnEDAPacketReceived;
        public event Action<byte[]> OnCompleteImageReceived; // When all parts of multi-packet image received
        public event Action<string> OnLog;

        /// <summary>
        /// Holds the current packet between calls, so a packet split across several serial reads is
        /// still joined.
        /// </summary>
        private List<byte> buffer = new List<byte>();
        private bool inPacket = false;

        private void Log(string message)
        {
            OnLog?.Invoke(message);
        }

        /// <summary>
        /// Process incoming data from EDA camera
        /// Looks for packets starting with STX (0x3C) and ending with ETX (0x3E)
        /// </summary>
        public void ProcessData(byte[] data, int length)
        {
            // Log all received data for debugging
            string hexDump = BitConverter.ToString(data, 0, Math.Min(length, 64)).Replace("-", " ");
            // Only the first 64 bytes are dumped to keep each log line bounded.
            if (length > 64) hexDump += "...";
            Log($"[EDA Protocol] 📥 Raw data ({length} bytes): {hexDump}");

            for (int i = 0; i < length; i++)
            {
                byte b = data[i];

                if (b == STX)
                {
                    // Start new packet - clear buffer
                    if (buffer.Count > 0)
                    {
                        Log($"[EDA Protocol] ⚠️ חבילה קודמת לא הושלמה ({buffer.Count} bytes) - מתחיל מחדש");
                    }
                    buffer.Clear();
                    buffer.Add(b);
                    inPacket = true;
                    Log($"[EDA Protocol] ✅ מצאתי STX (0x3C) במיקום {i}");
                }
                else if (b == ETX && inPacket)
                {
                    // End of packet
                    buffer.Add(b);
                    Log($"[EDA Protocol] ✅ מצאתי ETX (0x3E) - חבילה שלמה: {buffer.Count} bytes");

                    // Process complete packet
                    ProcessPacket(buffer.ToArray());

                    buffer.Clear();
                    inPacket = false;
                }
                else if (inPacket)
                {
                    buffer.Add(b);
                }
                else
                {
                    // Byte outside packet
                    if (i < 10) // First 10 bytes
                    {
                        Log($"[EDA Protocol] ⚠️ Byte מחוץ לחבילה: 0x{b:X2} במיקום {i}");
                    }
                }
            }

            // Log if we have incomplete packet in buffer
            if (inPacket && buffer.Count > 0)
            {
                Log($"[EDA Protocol] ⏳ חבילה בתהליך: {buffer.Count} bytes עד כה");
            }
        }

        /// <summary>
        /// Process complete EDA packet
        /// </summary>
        private void ProcessPacket(byte[] packet)
        {
            // A two-byte STX ETX packet passes this check but is rejected again by ParsePacket.
            if (packet.Length < 2)
            {
                Log($"[EDA Protocol] ❌ חבילה קטנה מדי: {packet.Length} bytes");
                return;
            }

            // Log hex dump
            string hexDump = BitConverter.ToString(packet).Replace("-", " ");
            Log($"[EDA Protocol] 📦 חבילה מלאה: {hexDump}");

            // Check for ACK response: 3C FF FF FF 3E
            if (IsAckPacket(packet))
            {
                Log($"[EDA Protocol] 📨 קיבלתי ACK מה-EDA");
                return;
            }

            try
            {
                EDAPacket edaPacket = ParsePacket(packet);
                if (edaPacket != null)
                {
                    OnEDAPacketReceived?.Invoke(edaPacket);
                }
                else
                {
                    Log($"[EDA Protocol] ⚠️ לא הצלחתי לפרסר את החבילה");
                }
            }
            catch (Exception ex)
            {
                Log($"[EDA Protocol] ❌ שגיאה בפענוח חבילה: {ex.Message}");
                Log($"[EDA Protocol] Stack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Check if packet is an ACK response: 3C FF FF FF 3E
        /// </summary>
        private bool IsAckPacket(byte[] packet)
        {
            return packet.Length == 5 &&
                   packet[0] == STX &&
                   packet[1] == 0xFF &&
                   packet[2] == 0xFF &&
                   packet[3] == 0xFF &&
                   packet[4] == ETX;
        }

        /// <summary>
        /// Un-escape byte stuffing (0x10 XX → XX)
        /// HID-USB adaptation: camera escapes STX/ETX in image data
        /// </summary>
        private byte[] UnescapeData(byte[] data)
        {
            List<byte> result = new List<byte>(data.Length);

            for (int i = 0; i < data.Length; i++)
            {
                if (i < data.Length - 1 && data[i] == 0x10)
                {
                    switch (data[i + 1])
                    {
                        case 0x01: // 0x10 0x01 → 0x3C (STX escaped)
                            result.Add(STX);
                            i++; // Skip next byte
                            break;
                        case 0x02: // 0x10 0x02 → 0x3E (ETX escaped)
                            result.Add(ETX);
                            i++; // Skip next byte
                            break;
                        case 0x10: // 0x10 0x10 → 0x10 (ESC escaped)
                            result.Add(0x10);
                            i++; // Skip next byte
                            break;
                        default:
                            // Not a valid escape sequence - keep as-is
                            result.Add(data[i]);
                            break;
                    }
                }
                else
                {
                    result.Add(data[i]);
                }
            }

            // Each escape pair shrinks the data by one byte, so this difference is the number of
            // escape sequences removed.
            int unescapedCount = data.Length - result.Count;
            if (unescapedCount > 0)
            {
                Log($"[EDA Protocol] 🔓 Un-escaped {unescapedCount} bytes: {data.Length} → {result.Count}");
            }

            return result.ToArray();
        }

        /// <summary>
        /// Parse EDA packet and extract data
        /// </summary>
        private EDAPacket ParsePacket(byte[] packet)
        {
            // Packet structure: STX + [Data] + [Checksum] + ETX

            if (packet.Length < 3)
            {
                Log($"[EDA Protocol] ❌ חבילה קטנה מדי לפענוח: {packet.Length} bytes");
                return null;
            }

            // Skip STX at beginning (index 0) and ETX at end
            int dataStart = 1;
            int dataEnd = packet.Length - 1;

            // Extract raw data
            byte[] rawData = new byte[dataEnd - dataStart];
            Array.Copy(packet, dataStart, rawData, 0, rawData.Length);

            // Last byte is a checksum - remove it before processing
            byte[] packetData = new byte[rawData.Length - 1];
            Array.Copy(rawData, 0, packetData, 0, packetData.Length);

            Log($"[EDA Protocol] 📊 מפענח חבילה: {packetData.Length} bytes של נתונים (ללא STX/ETX/checksum)");

            EDAPacket edaPacket = new EDAPacket();
            edaPacket.RawData = packet;
            edaPacket.DataLength = packetData.Length;

            // Six payload bytes are needed because the type byte sits at index 4 and the header
            // search starts at index 5.
            if (packetData.Length >= 6)
            {
                Log($"[EDA Protocol] מבנה החבילה: {packetData[0]:X2} {packetData[1]:X2} {packetData[2]:X2} {packetData[3]:X2} {packetData[4]:X2} {packetData[5]:X2}...");

                edaPacket.PacketType = packetData[4]; // Packet type at position 4

                // Check for multi-packet image header first
                MultiPacketImageInfo multiPacketInfo = ParseMultiPacketImageHeader(packetData);

                if (multiPacketInfo != null)
                {
                    // This is a multi-packet image!
                    Log($"[EDA Protocol] 📸 Multi-packet image: Frame={multiPacketInfo.FrameNumber}, Part={multiPacketInfo.PartNumber}/{multiPacketInfo.TotalParts}");

                    // Extract image data (after header)
                    byte[] imagePartData = new byte[packetData.Length - multiPacketInfo.HeaderLength];
                    Array.Copy(packetData, multiPacketInfo.HeaderLength, imagePartData, 0, imagePartData.Length);

                    // Accumulate this part and check if complete
                    AccumulateImagePart(multiPacketInfo.FrameNumber, multiPacketInfo.PartNumber,
                                       multiPacketInfo.TotalParts, imagePartData);

                    edaPacket.ContainsImage = true;
                    edaPacket.ImageData = imagePartData;
                    edaPacket.IsMultiPacketImage = true;
                    edaPacket.ImagePartNumber = multiPacketInfo.PartNumber;
                    edaPacket.ImageTotalParts = multiPacketInfo.TotalParts;
                }
                else
                {
                    // Single-packet image or data - check for JPEG immediately
                    int jpegStart = FindJPEGStart(packetData);
                    if (jpegStart >= 0)
                    {
                        edaPacket.ContainsImage = true;
                        edaPacket.ImageData = new byte[packetData.Length - jpegStart];
                        Array.Copy(packetData, jpegStart, edaPacket.ImageData, 0, edaPacket.ImageData.Length);
                        edaPacket.ImageData = UnescapeData(edaPacket.ImageData);
                        Log($"[EDA Protocol] 📸 מצאתי JPEG! מתחיל במיקום {jpegStart}, גודל: {edaPacket.ImageData.Length} bytes");

                        // Check if JPEG is ended (FF D9 marker)
                        bool hasJpegEnd = false;
                        if (edaPacket.ImageData.Length >= 2)
                        {
                            // Scans from the end so the last FF D9 is found, not an earlier one
                            // inside embedded thumbnail data.
                            for (int i = edaPacket.ImageData.Length - 2; i >= 0; i--)
                            {
                                if (edaPacket.ImageData[i] == 0xFF && edaPacket.ImageData[i + 1] == 0xD9)
                                {
                                    hasJpegEnd = true;
                                    Log($"[EDA Protocol] ✅ מצאתי סוף JPEG (FF D9) במיקום {i}");
                                    break;
                                }
                            }
                        }
                        if (!hasJpegEnd)
                        {
                            Log($"[EDA Protocol] ⚠️ JPEG לא הושלם - חסר EOI marker (FF D9)");
                        }
                    }
                    else
                    {
                        edaPacket.ContainsImage = false;
                        Log($"[EDA Protocol] 📦 חבילת נתונים (לא תמונה): {packetData.Length} bytes");

                        // Show first bytes in hex
                        string preview = "";
                        for (int i = 0; i < Math.Min(packetData.Length, 32); i++)
                        {
                            preview += $"{packetData[i]:X2} ";
                        }
                        if (packetData.Length > 32) preview += "...";
                        Log($"[EDA Protocol] תצוגה מקדימה: {preview}");
                    }
                }
            }
            else
            {
                Log($"[EDA Protocol] ⚠️ חבילה קצרה מדי ({packetData.Length} bytes) - לא יכול לפרסר מבנה");
            }

            return edaPacket;
        }

        /// <summary>
        /// Parse multi-packet image header
        /// Format: marker,frame,part,total,...
        /// </summary>
        private MultiPacketImageInfo ParseMultiPacketImageHeader(byte[] data)
        {
            // A header that matches a marker but has non-numeric fields makes int.Parse throw;
            // that is caught here and the packet is then treated as a non-multi-part packet.
            try
            {
                // Look for "10," or "00," or "!0," pattern
                // Search around position 5-9 for the marker
                for (int offset = 5; offset < Math.Min(data.Length - 8, 10); offset++)
                {
                    bool isHeader = false;
                    string marker = "";

                    if (data[offset] == 0x31 && data[offset + 1] == 0x30 && data[offset + 2] == 0x2C)
                    {
                        isHeader = true;
                        marker = "10";
                    }
                    else if (data[offset] == 0x30 && data[offset + 1] == 0x30 && data[offset + 2] == 0x2C)
                    {
                        isHeader = true;
                        marker = "00";
                    }
                    else if (data[offset] == 0x21 && data[offset + 1] == 0x30 && data[offset + 2] == 0x2C)
                    {
                        isHeader = true;
                        marker = "!0";
                    }

                    if (isHeader)
                    {
                        // Found header start - now parse the values
                        // Format after marker: frame,part,total,...

                        string headerStr = System.Text.Encoding.ASCII.GetString(data, offset, Math.Min(20, data.Length - offset));
                        string[] parts = headerStr.Split(',');

                        if (parts.Length >= 5)
                        {
                            // parts[0] = marker
                            // parts[1] = frame number
                            // parts[2] = part number
                            // parts[3] = total parts

                            if (parts[0] == "10" || parts[0] == "00" || parts[0] == "!0")
                            {
                                int frame = int.Parse(parts[1]);
                                int part = int.Parse(parts[2]);
                                int total = int.Parse(parts[3]);

                                // Header ends after the fourth comma
                                int headerEnd = headerStr.IndexOf(',', headerStr.IndexOf(',', headerStr.IndexOf(',', headerStr.IndexOf(',') + 1) + 1) + 1) + 1;

                                Log($"[EDA Protocol] ✅ Parsed multi-packet header: {marker},{frame},{part},{total}");

                                return new MultiPacketImageInfo
                                {
                                    FrameNumber = frame,
                                    PartNumber = part,
                                    TotalParts = total,
                                    HeaderLength = offset + headerEnd
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"[EDA Protocol] ⚠️ Failed to parse multi-packet header: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Accumulate image part and emit when complete
        /// </summary>
        private void AccumulateImagePart(int frameNumber, int partNumber, int totalParts, byte[] imageData)
        {
            // Initialize buffer for this frame if needed
            if (!imageBuffers.ContainsKey(frameNumber))
            {
                // Frames arrive one after another, so a frame still buffered here lost a part and
                // can never be completed; dropping it keeps its parts out of a reused frame number.
                imageBuffers.Clear();
                imageBuffers[frameNumber] = new Dictionary<int, byte[]>();
                Log($"[EDA Protocol] 🎬 התחלת frame חדש: {frameNumber}");
            }

            // Check for duplicate parts
            if (imageBuffers[frameNumber].ContainsKey(partNumber))
            {
                Log($"[EDA Protocol] ⚠️ חלק {partNumber} התקבל שוב! (דורס את החלק הקודם)");
            }

            // Store this part
            imageBuffers[frameNumber][partNumber] = imageData;
            Log($"[EDA Protocol] 📦 שמרתי חלק {partNumber}/{totalParts} ({imageData.Length} bytes)");

            // Log which parts we have every 5 parts or when close to complete
            int receivedCount = imageBuffers[frameNumber].Count;
            // Logs the received list every 5 parts and on each of the last few, e.g. with 40 parts
            // at counts 5, 10, ... and from 37 on.
            if (receivedCount % 5 == 0 || receivedCount >= totalParts - 3)
            {
                var receivedParts = imageBuffers[frameNumber].Keys.OrderBy(k => k).ToList();
                string partsStr = string.Join(", ", receivedParts);
                Log($"[EDA Protocol] 📋 חלקים שהתקבלו: [{partsStr}]");
            }

            // Check if we have all parts
            if (imageBuffers[frameNumber].Count == totalParts)
            {
                Log($"[EDA Protocol] 🎉 קיבלתי את כל {totalParts} החלקים! מרכיב תמונה...");

                // Log the final list of all parts before assembly
                var finalParts = imageBuffers[frameNumber].Keys.OrderBy(k => k).ToList();
                string finalPartsStr = string.Join(", ", finalParts);
                Log($"[EDA Protocol] 📋 רשימה סופית: [{finalPartsStr}]");

                byte[] completeImage = AssembleCompleteImage(frameNumber, totalParts);
                if (completeImage != null)
                {
                    Log($"[EDA Protocol] ✅ תמונה שלמה: {completeImage.Length:N0} bytes");

                    // Check if JPEG markers exist
                    bool hasJpegStart = completeImage.Length >= 2 &&
                                        completeImage[0] == 0xFF &&
                                        completeImage[1] == 0xD8;
                    bool hasJpegEnd = completeImage.Length >= 2 &&
                                      completeImage[completeImage.Length - 2] == 0xFF &&
                                      completeImage[completeImage.Length - 1] == 0xD9;

                    Log($"[EDA Protocol] 🔍 JPEG Start (FF D8): {(hasJpegStart ? "✅ יש" : "❌ חסר")}");
                    Log($"[EDA Protocol] 🔍 JPEG End (FF D9): {(hasJpegEnd ? "✅ יש" : "❌ חסר")}");

                    // Emit complete image
                    OnCompleteImageReceived?.Invoke(completeImage);
                }

                // Clean up
                imageBuffers.Remove(frameNumber);
            }
            else
            {
                Log($"[EDA Protocol] ⏳ ממתין לעוד חלקים... ({imageBuffers[frameNumber].Count}/{totalParts})");

                // Show missing parts if close to complete
                if (receivedCount >= totalParts - 5)
                {
                    var receivedParts = imageBuffers[frameNumber].Keys.OrderBy(k => k).ToList();
                    var missing = new List<int>();
                    // Part numbers are 1-based, matching the range used during assembly.
                    for (int i = 1; i <= totalParts; i++)
                    {
                        if (!receivedParts.Contains(i))
                            missing.Add(i);
                    }
                    if (missing.Count > 0)
                    {
                        string missingStr = string.Join(", ", missing);
                        Log($"[EDA Protocol] 🔍 חלקים חסרים: [{missingStr}]");
                    }
                }
            }
        }

        /// <summary>
        /// Assemble complete image from all parts (with un-escape applied)
        /// </summary>
        private byte[] AssembleCompleteImage(int frameNumber, int totalParts)
        {
            try
            {
                // Check which parts are missing BEFORE attempting assembly
                var missingParts = new List<int>();
                for (int i = 1; i <= totalParts; i++)
                {
                    if (!imageBuffers[frameNumber].ContainsKey(i))
                    {
                        missingParts.Add(i);
                    }
                }

                if (missingParts.Count > 0)
                {
                    // Log missing parts for debugging
                    string missing = string.Join(", ", missingParts);
                    Log($"[EDA Protocol] ❌ חסרים {missingParts.Count} חלקים: [{missing}]");

                    // Log ALL received parts
                    var receivedParts = imageBuffers[frameNumber].Keys.OrderBy(k => k).ToList();
                    string received = string.Join(", ", receivedParts);
                    Log($"[EDA Protocol] 📋 התקבלו רק: [{received}]");

                    return null;
                }

                // Calculate total size
                int totalSize = 0;
                // Summing first lets the result be allocated once; parts are copied in ascending
                // part order, not arrival order.
                for (int i = 1; i <= totalParts; i++)
                {
                    totalSize += imageBuffers[frameNumber][i].Length;
                }

                Log($"[EDA Protocol] 🔧 מרכיב תמונה מ-{totalParts} חלקים, גודל כולל: {totalSize:N0} bytes");

                // Assemble in order
                byte[] completeImage = new byte[totalSize];
                int offset = 0;

                for (int i = 1; i <= totalParts; i++)
                {
                    byte[] part = imageBuffers[frameNumber][i];
                    Array.Copy(part, 0, completeImage, offset, part.Length);
                    offset += part.Length;
                }

                Log($"[EDA Protocol] ✅ הרכבה הושלמה: {completeImage.Length:N0} bytes");

                // Apply un-escape to entire assembled image
                // HID-USB escapes can span across packet boundaries!
                Log($"[EDA Protocol] 🔓 מתחיל un-escape של התמונה המורכבת...");
                completeImage = UnescapeData(completeImage);
                Log($"[EDA Protocol] ✅ Un-escape הושלם: {completeImage.Length:N0} bytes");

                // Trim extra data after FF D9 marker
                int eoi = -1;
                for (int i = completeImage.Length - 2; i >= 0; i--)
                {
                    if (completeImage[i] == 0xFF && completeImage[i + 1] == 0xD9)
                    {
                        // eoi is the index of the D9 byte, so the trimmed length is eoi + 1; e.g.
                        // FF D9 at 998 and 999 in 1005 bytes keeps 1000 and drops 5.
                        eoi = i + 1; // Position of D9
                        break;
                    }
                }

                // No trimming is done when there is no FF D9 or when it already ends the data.
                if (eoi > 0 && eoi < completeImage.Length - 1)
                {
                    int extraBytes = completeImage.Length - eoi - 1;
                    Log($"[EDA Protocol] ✂️ חותך {extraBytes} bytes נוספים אחרי FF D9");

                    byte[] trimmedImage = new byte[eoi + 1];
                    Array.Copy(completeImage, 0, trimmedImage, 0, trimmedImage.Length);

                    Log($"[EDA Protocol] ✅ תמונה סופית: {trimmedImage.Length:N0} bytes (אחרי חיתוך)");
                    return trimmedImage;
                }

                Log($"[EDA Protocol] ✅ תמונה סופית: {completeImage.Length:N0} bytes");
                return completeImage;
            }
            catch (Exception ex)
            {
                Log($"[EDA Protocol] ❌ שגיאה בהרכבת תמונה: {ex.Message}");
                Log($"[EDA Protocol] Stack: {ex.StackTrace}");
                return null;
            }
        }

        /// <summary>
        /// Find JPEG start marker (FF D8) in data
        /// </summary>
        private int FindJPEGStart(byte[] data)
        {
            for (int i = 0; i < data.Length - 1; i++)
            {
                if (data[i] == 0xFF && data[i + 1] == 0xD8)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Drop the parts of every image not yet complete
        /// </summary>
        public void ResetImageBuffers()
        {
            imageBuffers.Clear();
        }

        /// <summary>
        /// Create ACK packet to send to EDA
        /// ACK format: 3C FF FF FF 3E
        /// </summary>
        public byte[] CreateAck()
        {
            return new byte[] { STX, 0xFF, 0xFF, 0xFF, ETX };
        }
    }

    public class EDAPacket
    {
        public byte[] RawData { get; set; }
        public int DataLength { get; set; }
        public byte PacketType { get; set; }
        public bool ContainsImage { get; set; }
        public byte[] ImageData { get; set; }

        // Multi-packet image support
        public bool IsMultiPacketImage { get; set; }
        public int ImagePartNumber { get; set; }
        public int ImageTotalParts { get; set; }
    }
}
