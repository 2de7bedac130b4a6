/*
 * Reads bytes from a serial port, frames them into device packets with one of two protocol
 * handlers chosen at construction, and re-raises the results as events with log messages. Each
 * DataReceived call appends the bytes read to receiveBuffer and runs ProcessBuffer. In MDSM22 mode
 * ProcessBuffer scans for start bytes and cuts whole packets off the front; in EDA mode it hands
 * everything to EDAProtocol and empties the buffer. The protocol handlers call back into this
 * class, which sends an acknowledgement unless passive, joins MDSM22 snapshot parts into
 * currentImageStream, and forwards EDA images. Connect must succeed before anything is received or
 * sent, and events are raised on the thread that SerialPort uses for DataReceived.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;

namespace MDSM22_Monitor
{
    public class DeviceConnection
    {
        private SerialPort serialPort;
        private MDSM22Protocol mdsm22Protocol;
        private EDAProtocol edaProtocol;
        private ProtocolType protocolType;
        /// <summary>
        /// Holds bytes not yet consumed by ProcessBuffer; in MDSM22 mode a partial packet waits
        /// here between reads, while in EDA mode it is emptied after every read.
        /// </summary>
        private List<byte> receiveBuffer = new List<byte>();
        /// <summary>
        /// Collects snapshot payloads across packets until the packet whose number equals the total
        /// arrives, then is replaced with a fresh stream; packet 1 also starts a fresh one.
        /// </summary>
        private MemoryStream currentImageStream = new MemoryStream();

        public string DeviceName { get; private set; }
        public bool IsPassiveMode { get; private set; }
        /// <summary>
        /// False before Connect, after Disconnect, or when the port object exists but is not open.
        /// </summary>
        public bool IsConnected => serialPort?.IsOpen ?? false;

        public int SnapshotPacketsReceived { get; private set; }
        public int SnapshotTotalPackets { get; private set; }

        public event Action<string> OnLog;
        public event Action<BasicPacket> OnBasicPacketReceived;
        public event Action<SnapshotPacket> OnSnapshotPacketReceived;
        public event Action<byte[]> OnSnapshotComplete;
        public event Action<EDAPacket> OnEDAPacketReceived;
        public event Action<byte[]> OnCompleteImageReceived; // Multi-packet image complete

        /// <summary>
        /// Only the handler for the chosen protocol is created and the other stays null, so the
        /// protocol cannot be switched later and every protocol-specific call must follow
        /// protocolType.
        /// </summary>
        public DeviceConnection(string deviceName, bool passiveMode, ProtocolType protocol = ProtocolType.MDSM22)
        {
            DeviceName = deviceName;
            IsPassiveMode = passiveMode;
            protocolType = protocol;

            if (protocol == ProtocolType.MDSM22)
            {
                mdsm22Protocol = new MDSM22Protocol();
                mdsm22Protocol.OnBasicPacketReceived += Protocol_OnBasicPacketReceived;
                mdsm22Protocol.OnSnapshotPacketReceived += Protocol_OnSnapshotPacketReceived;
            }
            else
            {
                edaProtocol = new EDAProtocol();
                edaProtocol.OnEDAPacketReceived += EdaProtocol_OnPacketReceived;
                edaProtocol.OnCompleteImageReceived += EdaProtocol_OnCompleteImageReceived;
                // EDAProtocol messages go through Log, so they carry the same mode symbol and
                // device name prefix as this class's own messages.
                edaProtocol.OnLog += Log;
            }
        }

        public bool Connect(string portName, int baudRate)
        {
            try
            {
                // Opens the port as 8 data bits, no parity, one stop bit.
                serialPort = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
                // The handler is attached before Open, so bytes arriving right after opening are
                // still delivered.
                serialPort.DataReceived += SerialPort_DataReceived;
                serialPort.Open();

                string mode = IsPassiveMode ? "האזנה בלבד" : "פעיל";
                Log($"✅ מחובר ל-{portName} ({mode})");
                return true;
            }
            catch (Exception ex)
            {
                // Open failures are reported through the log and the return value only; the caller
                // must check the bool.
                Log($"❌ שגיאה בחיבור: {ex.Message}");
                return false;
            }
        }

        public void Disconnect()
        {
            // Does nothing when the port was never opened, so calling it twice is harmless.
            if (serialPort != null && serialPort.IsOpen)
            {
                serialPort.Close();
                serialPort.Dispose();
                serialPort = null;
                Log("🔌 מנותק");
            }
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                int bytesToRead = serialPort.BytesToRead;
                byte[] buffer = new byte[bytesToRead];
                // Read may return fewer bytes than were reported available; only those are data.
                bytesToRead = serialPort.Read(buffer, 0, bytesToRead);
                Array.Resize(ref buffer, bytesToRead);

                // These counts are used only for the log line below.
                int beforeCount = receiveBuffer.Count;
                int afterCount = beforeCount + bytesToRead;

                Log($"📥 קיבלתי {bytesToRead} bytes (buffer: {beforeCount} → {afterCount})");

                receiveBuffer.AddRange(buffer);
                ProcessBuffer();
            }
            catch (Exception ex)
            {
                Log($"❌ שגיאה בקריאת נתונים: {ex.Message}");
            }
        }

        private void ProcessBuffer()
        {
            if (protocolType == ProtocolType.EDA)
            {
                // Pass all data to EDA protocol
                edaProtocol.ProcessData(receiveBuffer.ToArray(), receiveBuffer.Count);
                receiveBuffer.Clear();
                return;
            }

            // MDS M22 protocol processing
            while (receiveBuffer.Count > 0)
            {
                // The loop stops when the buffer is empty or when a packet at the front is still
                // incomplete, leaving those bytes for the next read.
                if (receiveBuffer[0] == 0x5B)
                {
                    Log($"✅ מצאתי Basic STX (0x5B)");

                    // The whole buffer is copied on each pass, and the extractor decides from it
                    // whether a full packet starts at index 0.
                    byte[] packet = mdsm22Protocol.ExtractBasicPacket(receiveBuffer.ToArray());
                    if (packet != null)
                    {
                        Log($"✅ חבילה בסיסית מלאה ({packet.Length} bytes)");
                        // Removing exactly the packet's length from the front leaves the next
                        // candidate start byte at index 0 for the following pass.
                        receiveBuffer.RemoveRange(0, packet.Length);
                    }
                    else
                    {
                        Log($"⏳ חבילה בסיסית לא שלמה - ממתין לעוד נתונים");
                        break;
                    }
                }
                else if (receiveBuffer[0] == 0x5A)
                {
                    Log($"✅ מצאתי Snapshot STX (0x5A) - בבאפר {receiveBuffer.Count} bytes");

                    // Expected total packet size: 13 + N (N = data size from bytes 5-6)
                    if (receiveBuffer.Count >= 7)
                    {
                        // The size is big-endian in bytes 5 and 6. For example, 0x01 and 0x2C give
                        // 300, so 313 bytes are expected. The value is only logged; extraction
                        // decides for itself.
                        int dataSize = (receiveBuffer[5] << 8) | receiveBuffer[6];
                        int expectedTotal = 13 + dataSize;
                        Log($"   📏 נתונים צפויים: {dataSize} bytes, סה\"כ חבילה: {expectedTotal} bytes");
                    }

                    byte[] packet = mdsm22Protocol.ExtractSnapshotPacket(receiveBuffer.ToArray());
                    if (packet != null)
                    {
                        Log($"✅ חבילת תמונה מלאה ({packet.Length} bytes)");
                        receiveBuffer.RemoveRange(0, packet.Length);
                    }
                    else
                    {
                        Log($"⏳ חבילת תמונה לא שלמה - ממתין לעוד נתונים (יש {receiveBuffer.Count} bytes)");
                        break;
                    }
                }
                else
                {
                    // Any byte that is neither start value is dropped one at a time until the
                    // buffer is resynchronised on a start byte.
                    receiveBuffer.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// The ACK goes out before any event is raised, so subscribers run only after the camera
        /// has been answered. ACK packets sent by the camera are filtered out in EDAProtocol and
        /// never arrive here.
        /// </summary>
        private void EdaProtocol_OnPacketReceived(EDAPacket packet)
        {
            Log($"📦 קיבלתי EDA packet: {packet.DataLength} bytes");

            // Send ACK after receiving packet
            if (!IsPassiveMode)
            {
                SendAck();
                Log($"📤 EDA ACK נשלח");
            }
            else
            {
                Log($"👂 מאזין בלבד - לא שולח ACK");
            }

            // If packet contains image, handle it
            if (packet.ContainsImage && packet.ImageData != null && !packet.IsMultiPacketImage)
            {
                // Single packet image - emit immediately
                Log($"📸 תמונה single-packet: {packet.ImageData.Length} bytes");
                // For a single-packet image, EDAProtocol has already cut the data from the first
                // FF D8 and removed its escaping.
                OnSnapshotComplete?.Invoke(packet.ImageData);
            }
            else if (packet.IsMultiPacketImage)
            {
                // Multi-packet image - accumulated in EDAProtocol, will emit when complete
                Log($"📸 חלק multi-packet {packet.ImagePartNumber}/{packet.ImageTotalParts} - ממתין לשאר החלקים");
            }

            // Raised for every parsed packet, image or not. For the last part of a multi-packet
            // image, EDAProtocol has already raised its complete-image event before this call.
            OnEDAPacketReceived?.Invoke(packet);
        }

        private void EdaProtocol_OnCompleteImageReceived(byte[] completeImage)
        {
            Log($"[🔗 EDA] 🎉 קיבלתי תמונה שלמה multi-packet: {completeImage.Length:N0} bytes");
            // The image is the parts in number order, un-escaped and trimmed after the last FF D9.
            OnCompleteImageReceived?.Invoke(completeImage);
        }

        private void Protocol_OnBasicPacketReceived(BasicPacket packet)
        {
            OnBasicPacketReceived?.Invoke(packet);
        }

        private void Protocol_OnSnapshotPacketReceived(SnapshotPacket packet)
        {
            // Log immediately when packet is received
            Log($"📸 קיבלתי חבילת תמונה {packet.CurrentPackageNumber}/{packet.TotalPackages} ({packet.CurrentPackageDataSize} bytes)");

            if (!IsPassiveMode)
            {
                SendAck();
                Log($"📤 ACK נשלח");
            }
            else
            {
                Log($"👂 מאזין בלבד - לא שולח ACK (מצפה שהמערכת החיצונית שולחת ACK)");
            }

            // Track packet numbers
            SnapshotPacketsReceived = packet.CurrentPackageNumber;
            // Both properties hold the latest packet's values, not a count. For example, after
            // packet 2 of 5 they read 2 and 5.
            SnapshotTotalPackets = packet.TotalPackages;

            Log($"📸 חבילת תמונה {packet.CurrentPackageNumber}/{packet.TotalPackages} ({packet.CurrentPackageDataSize} bytes)");

            // Part 1 starts a new snapshot, so the parts of one that lost its last part are not
            // joined into it.
            if (packet.CurrentPackageNumber == 1)
            {
                currentImageStream = new MemoryStream();
            }

            // Accumulate image data
            currentImageStream.Write(packet.ImageData, 0, packet.ImageData.Length);
            Log($"✅ סה\"כ נתונים: {currentImageStream.Length} bytes");

            if (!IsPassiveMode)
            {
                Log($"📤 ACK נשלח");
            }
            else
            {
                Log($"👂 מאזין בלבד - לא שולח ACK");
            }

            OnSnapshotPacketReceived?.Invoke(packet);

            // Completion depends only on the packet number matching the total. With a total of 3,
            // packets 1, 2 and 3 are written in the order they arrive, and the stream is emitted
            // when number 3 arrives.
            if (packet.CurrentPackageNumber == packet.TotalPackages)
            {
                Log($"🎉 קיבלתי את כל {packet.TotalPackages} החלקים!");
                // ToArray returns every byte written since the stream was last replaced.
                byte[] completeImage = currentImageStream.ToArray();
                OnSnapshotComplete?.Invoke(completeImage);
                // The fresh stream means a later snapshot starts empty even if its packet 1 never
                // arrives.
                currentImageStream = new MemoryStream();
            }
        }

        private void SendAck()
        {
            // Nothing is sent in passive mode or without an open port, and no message is logged in
            // those cases. Write errors are logged, not thrown.
            if (serialPort != null && serialPort.IsOpen && !IsPassiveMode)
            {
                try
                {
                    byte[] ack;
                    if (protocolType == ProtocolType.EDA)
                    {
                        ack = edaProtocol.CreateAck();
                    }
                    else
                    {
                        ack = new byte[] { 0x1A, 0x01, 0x79, 0x5D };
                    }
                    serialPort.Write(ack, 0, ack.Length);
                }
                catch (Exception ex)
                {
                    Log($"❌ שגיאה בשליחת ACK: {ex.Message}");
                }
            }
        }

        public void RequestSnapshot()
        {
            // An active connection without an open port silently sends nothing; only passive mode
            // is reported.
            if (serialPort != null && serialPort.IsOpen && !IsPassiveMode)
            {
                try
                {
                    byte[] request = new byte[] { 0x5A, 0x79, 0x42, 0x5D };
                    serialPort.Write(request, 0, request.Length);
                    Log($"📤 בקשה לשליחת תמונות נשלחה");
                }
                catch (Exception ex)
                {
                    Log($"❌ שגיאה בשליחת בקשה: {ex.Message}");
                }
            }
            else if (IsPassiveMode)
            {
                Log($"⚠️ לא ניתן לבקש תמונות במצב האזנה");
            }
        }

        /// <summary>
        /// Call this to discard a partly received snapshot, otherwise its later parts would still be
        /// joined into an image.
        /// </summary>
        public void ResetImageStream()
        {
            currentImageStream = new MemoryStream();
            // edaProtocol is null in MDSM22 mode, hence the conditional call.
            edaProtocol?.ResetImageBuffers();
            SnapshotPacketsReceived = 0;
            SnapshotTotalPackets = 0;
        }

        /// <summary>
        /// Every message is prefixed with the mode symbol and device name, so output from several
        /// connections can be told apart. It is raised on whichever thread called, often the serial
        /// event thread.
        /// </summary>
        private void Log(string message)
        {
            string prefix = IsPassiveMode ? "🎧" : "🔗";
            OnLog?.Invoke($"[{prefix} {DeviceName}] {message}");
        }
    }
}
