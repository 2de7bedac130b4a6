/*
 * Drives a two-tab monitor window for two serial links, one DeviceConnection each, and turns their
 * events into on-screen state, one shared timestamped log and files under Snapshots. Each device
 * event handler first re-posts itself with BeginInvoke when called off the UI thread, and only
 * then touches controls. Each finished image is decoded into an independent Bitmap copy, shown,
 * written to disk and kept with its arrival time in the last-image fields, which the compare
 * window reads later. JPEG start and end markers are checked to flag cut images;
 * CheckImageCompleteness holds the end-marker rule for the compare window and the EDA snapshot
 * path. The constructor builds the controls first, then the device objects, then the UI defaults
 * that need both.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace MDSM22_Monitor
{
    public class MainForm : Form
    {
        /// <summary>
        /// The MDSM-22 link. UpdateConnectionState tells the two links apart by comparing against
        /// this reference, so it must be assigned before that method runs.
        /// </summary>
        private DeviceConnection mdsm22Device;
        /// <summary>
        /// The EDA link, matched by reference in UpdateConnectionState in the same way.
        /// </summary>
        private DeviceConnection edaDevice;
        /// <summary>
        /// Bytes of the latest MDSM-22 snapshot. They are stored before decoding, so this can hold
        /// data that failed to display. The Clear button does not reset it, so the compare window
        /// still shows it afterwards.
        /// </summary>
        private byte[] lastMdsm22Image;
        /// <summary>
        /// Bytes of the latest EDA image, written by both the single-packet and the multi-packet
        /// handlers, so it holds whichever finished last.
        /// </summary>
        private byte[] lastEdaImage;
        /// <summary>
        /// Local time at which the matching image reached the UI thread. The compare window
        /// subtracts the MDSM-22 time from the EDA time.
        /// </summary>
        private DateTime lastMdsm22ImageTime;
        private DateTime lastEdaImageTime;

        // ========================================
        // UI Components - Tabs
        // ========================================
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabMdsm22;
        private System.Windows.Forms.TabPage tabEda;
        private System.Windows.Forms.TextBox txtLog;
        private System.Windows.Forms.Button btnClearLog;
        private System.Windows.Forms.Button btnCompare;

        // MDSM-22 Tab
        private System.Windows.Forms.ComboBox cmbMdsm22Port;
        private System.Windows.Forms.ComboBox cmbMdsm22Baud;
        private System.Windows.Forms.Button btnMdsm22Connect;
        private System.Windows.Forms.Button btnMdsm22Disconnect;
        private System.Windows.Forms.Label lblMdsm22Status;
        private System.Windows.Forms.PictureBox picMdsm22;
        private System.Windows.Forms.ProgressBar progressMdsm22;
        private System.Windows.Forms.Label lblMdsm22Progress;
        private System.Windows.Forms.Label lblMdsm22ImageSize;
        private System.Windows.Forms.Label lblMdsm22Speed;
        private System.Windows.Forms.Label lblMdsm22Driver;
        private System.Windows.Forms.Label lblMdsm22Drowsiness;
        private System.Windows.Forms.Label lblMdsm22Distraction;
        private System.Windows.Forms.Label lblMdsm22Phone;
        private System.Windows.Forms.Label lblMdsm22Smoking;
        private System.Windows.Forms.Label lblMdsm22Yawning;
        private System.Windows.Forms.Button btnMdsm22Request;
        private System.Windows.Forms.Button btnMdsm22Save;
        private System.Windows.Forms.Button btnMdsm22Clear;

        // EDA Tab
        private System.Windows.Forms.ComboBox cmbEdaPort;
        private System.Windows.Forms.ComboBox cmbEdaBaud;
        private System.Windows.Forms.Button btnEdaConnect;
        private System.Windows.Forms.Button btnEdaDisconnect;
        private System.Windows.Forms.Label lblEdaStatus;
        private System.Windows.Forms.PictureBox picEda;
        private System.Windows.Forms.ProgressBar progressEda;
        private System.Windows.Forms.Label lblEdaProgress;
        private System.Windows.Forms.Label lblEdaImageSize;
        private System.Windows.Forms.Button btnEdaSave;
        private System.Windows.Forms.Button btnEdaClear;

        // Static labels and groups
        private System.Windows.Forms.Label lblMdsm22Port;
        private System.Windows.Forms.Label lblMdsm22Baud;
        private System.Windows.Forms.GroupBox grpMdsm22Status;
        private System.Windows.Forms.GroupBox grpMdsm22Dsm;
        private System.Windows.Forms.Label lblDrowsinessText;
        private System.Windows.Forms.Label lblDistractionText;
        private System.Windows.Forms.Label lblPhoneText;
        private System.Windows.Forms.Label lblSmokingText;
        private System.Windows.Forms.Label lblYawningText;
        private System.Windows.Forms.Label lblEdaPort;
        private System.Windows.Forms.Label lblEdaBaud;
        private System.Windows.Forms.Label lblEdaInfo;
        private System.Windows.Forms.GroupBox grpEdaInfo;
        private System.Windows.Forms.Label lblEdaInfoText;

        // ========================================
        // Constructor
        // ========================================
        public MainForm()
        {
            // The order matters. InitializeComponent creates the controls and the string baud
            // items that InitializeUI selects. InitializeDevices must run before InitializeUI,
            // because UpdateConnectionState matches on the device references.
            InitializeComponent();
            InitializeDevices();
            InitializeUI();
        }

        // ========================================
        // Initialization
        // ========================================
        private void InitializeDevices()
        {
            // MDSM-22
            mdsm22Device = new DeviceConnection("MDSM-22", true, ProtocolType.MDSM22);
            // Both devices share this log handler, so messages from the two links interleave in
            // txtLog in the order they reach the UI thread.
            mdsm22Device.OnLog += Device_OnLog;
            mdsm22Device.OnBasicPacketReceived += Mdsm22_OnBasicPacketReceived;
            mdsm22Device.OnSnapshotPacketReceived += Mdsm22_OnSnapshotPacketReceived;
            mdsm22Device.OnSnapshotComplete += Mdsm22_OnSnapshotComplete;

            // EDA
            edaDevice = new DeviceConnection("EDA", true, ProtocolType.EDA);
            // EDA progress comes from the multi-packet fields of EDAPacket in
            // Eda_OnEDAPacketReceived, not from a snapshot-package event.
            edaDevice.OnLog += Device_OnLog;
            edaDevice.OnEDAPacketReceived += Eda_OnEDAPacketReceived;
            edaDevice.OnSnapshotComplete += Eda_OnSnapshotComplete;
            // Two completion events reach the EDA tab. Both overwrite lastEdaImage and picEda, so
            // the last one to fire decides what is shown and compared.
            edaDevice.OnCompleteImageReceived += Eda_OnCompleteImageReceived;
        }

        private void InitializeUI()
        {
            // MDSM-22 Port
            var ports = SerialPort.GetPortNames();
            // The same port list fills both combos, taken once at startup; ports plugged in later
            // do not appear.
            cmbMdsm22Port.Items.AddRange(ports);
            cmbEdaPort.Items.AddRange(ports);

            // With two or more ports the EDA combo defaults to the second entry, e.g. COM3 and
            // COM4 give MDSM-22 COM3 and EDA COM4. With one port both combos point to it. With
            // none nothing is selected, and the Connect handlers show a warning.
            if (ports.Length > 0)
            {
                cmbMdsm22Port.SelectedIndex = 0;
                if (ports.Length > 1)
                    cmbEdaPort.SelectedIndex = 1;
                else
                    cmbEdaPort.SelectedIndex = 0;
            }

            // Baud Rate
            cmbMdsm22Baud.SelectedItem = "115200";
            // Selecting by value works only because the designer added the baud items as strings.
            // An int 115200 would match no item and leave the selection unchanged.
            cmbEdaBaud.SelectedItem = "115200";

            // Puts both tabs into the disconnected button and status state before any connection
            // attempt.
            UpdateConnectionState(mdsm22Device, false);
            UpdateConnectionState(edaDevice, false);

            // These are relative paths, resolved against the process working directory.
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory("Snapshots/MDSM22");
            Directory.CreateDirectory("Snapshots/EDA");
        }

        // ========================================
        // Event Handlers - Common
        // ========================================
        private void Device_OnLog(string message)
        {
            // Device events can be raised off the UI thread. This re-posts the same call to the UI
            // thread asynchronously and returns, so the device side never waits for the UI. Calls
            // made from UI-thread handlers fall straight through.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Device_OnLog(message)));
                return;
            }

            // The timestamp is taken when the line reaches the UI thread, not when the device
            // raised the event.
            txtLog.AppendText($"{DateTime.Now:HH:mm:ss.fff} {message}{Environment.NewLine}");
            // Moving the caret to the end and scrolling to it keeps the newest line in view.
            txtLog.SelectionStart = txtLog.Text.Length;
            txtLog.ScrollToCaret();
        }

        // ========================================
        // MDSM-22 Events
        // ========================================
        private void Mdsm22_OnBasicPacketReceived(BasicPacket packet)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Mdsm22_OnBasicPacketReceived(packet)));
                return;
            }

            // A basic packet only updates the speed and driver labels and the DSM indicators; it
            // never touches the image area.
            lblMdsm22Speed.Text = $"מהירות: {packet.Speed} km/h";
            lblMdsm22Driver.Text = $"נהג: {packet.DriverName}";

            // The labels are passed in bit order, so the first label reflects bit 0x01 and the
            // fifth reflects bit 0x10.
            UpdateDsmIndicators(packet.DSMEvent,
                lblMdsm22Drowsiness, lblMdsm22Distraction, lblMdsm22Phone, lblMdsm22Smoking, lblMdsm22Yawning);
        }

        private void Mdsm22_OnSnapshotPacketReceived(SnapshotPacket packet)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Mdsm22_OnSnapshotPacketReceived(packet)));
                return;
            }

            // Maximum is set before Value because a ProgressBar throws when Value falls outside
            // Minimum..Maximum. For example, package 3 of 12 sets Maximum 12, then Value 3.
            progressMdsm22.Maximum = packet.TotalPackages;
            progressMdsm22.Value = packet.CurrentPackageNumber;
            lblMdsm22Progress.Text = $"תמונה: {packet.CurrentPackageNumber}/{packet.TotalPackages}";
        }

        private void Mdsm22_OnSnapshotComplete(byte[] imageData)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Mdsm22_OnSnapshotComplete(imageData)));
                return;
            }

            // These are stored before decoding, so the compare window still gets the bytes when
            // the decode below fails.
            lastMdsm22Image = imageData;
            lastMdsm22ImageTime = DateTime.Now;

            try
            {
                // GDI+ needs the source stream open for the life of an image loaded from it. new
                // Bitmap(img) makes an independent copy, so both the stream and img can be
                // disposed.
                using (MemoryStream ms = new MemoryStream(imageData))
                {
                    using (var img = Image.FromStream(ms))
                    {
                        // Disposing the previous Bitmap releases its GDI+ handle. The PictureBox
                        // does not dispose an image it replaces.
                        if (picMdsm22.Image != null)
                            picMdsm22.Image.Dispose();

                        picMdsm22.Image = new Bitmap(img);
                    }
                }

                // This is reached only after a successful decode. MDSM-22 images are not checked
                // for the end marker here, so any decodable image is labelled green.
                lblMdsm22ImageSize.Text = $"גודל: {imageData.Length:N0} bytes ✅";
                lblMdsm22ImageSize.ForeColor = Color.Green;
                Device_OnLog($"[🔗 MDSM-22] 💾 תמונה שלמה: {imageData.Length:N0} bytes");

                // The name has one-second resolution, so a second image within the same second
                // overwrites the first file. The file is written only when decoding succeeded,
                // because a throw skips these lines.
                string filename = $"Snapshots/MDSM22/{DateTime.Now:yyyy-MM-dd_HH-mm-ss}_snapshot.jpg";
                File.WriteAllBytes(filename, imageData);
                Device_OnLog($"[🔗 MDSM-22] 📁 נשמר ל: {filename}");
            }
            catch (Exception ex)
            {
                // Both a decode failure and a failed file write land here. A write failure arrives
                // after the new image is already shown, yet the label turns red.
                Device_OnLog($"[🔗 MDSM-22] ❌ שגיאה בהצגת תמונה: {ex.Message}");
                lblMdsm22ImageSize.Text = "שגיאה בתמונה ❌";
                lblMdsm22ImageSize.ForeColor = Color.Red;
            }
        }

        // ========================================
        // EDA Events
        // ========================================
        private void Eda_OnEDAPacketReceived(EDAPacket packet)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Eda_OnEDAPacketReceived(packet)));
                return;
            }

            // Every EDA packet is logged with its length and its type byte as two hex digits, so
            // type 3 prints as 0x03.
            Device_OnLog($"[🔗 EDA] 📦 EDA Packet: {packet.DataLength} bytes, Type: 0x{packet.PacketType:X2}");

            // There are three cases. A single-packet image goes straight to
            // Eda_OnSnapshotComplete, called directly because this already runs on the UI thread.
            // A part of a multi-packet image only moves the progress bar. Any other packet is just
            // logged. This form shows a whole multi-packet image only when OnCompleteImageReceived
            // fires.
            if (packet.ContainsImage && packet.ImageData != null && !packet.IsMultiPacketImage)
            {
                Device_OnLog($"[🔗 EDA] 📸 Single-packet image: {packet.ImageData.Length} bytes");
                Eda_OnSnapshotComplete(packet.ImageData);
            }

            // תמונה מפוצלת - מעקב אחרי התקדמות
            else if (packet.IsMultiPacketImage)
            {
                Device_OnLog($"[🔗 EDA] 📦 Multi-packet part {packet.ImagePartNumber}/{packet.ImageTotalParts} received");

                // עדכון התקדמות
                progressEda.Maximum = packet.ImageTotalParts;
                // Value is set after Maximum so that a part number above the old maximum does not
                // throw; part 7 of 20 sets Maximum 20, then Value 7.
                progressEda.Value = packet.ImagePartNumber;
                lblEdaProgress.Text = $"תמונה: {packet.ImagePartNumber}/{packet.ImageTotalParts}";
            }
        }

        private void Eda_OnSnapshotPacketReceived(SnapshotPacket packet)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Eda_OnSnapshotPacketReceived(packet)));
                return;
            }

            progressEda.Maximum = packet.TotalPackages;
            progressEda.Value = packet.CurrentPackageNumber;
            lblEdaProgress.Text = $"תמונה: {packet.CurrentPackageNumber}/{packet.TotalPackages}";
        }

        private void Eda_OnSnapshotComplete(byte[] imageData)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Eda_OnSnapshotComplete(imageData)));
                return;
            }

            // These are recorded before any check, so the compare window sees the bytes even if
            // display fails below.
            lastEdaImage = imageData;
            lastEdaImageTime = DateTime.Now;

            Device_OnLog($"[🔗 EDA] 💾 קיבלתי נתונים: {imageData.Length} bytes");
            
            // דיבוג: הדפס את ה-4 bytes הראשונים והאחרונים
            if (imageData.Length >= 4)
            {
                // Dumping the first and last four bytes as hex lets a cut or shifted image be
                // spotted in the log. Arrays shorter than four bytes skip the dump.
                Device_OnLog($"[🔗 EDA] 🔍 4 bytes ראשונים: {imageData[0]:X2} {imageData[1]:X2} {imageData[2]:X2} {imageData[3]:X2}");
                Device_OnLog($"[🔗 EDA] 🔍 4 bytes אחרונים: {imageData[imageData.Length-4]:X2} {imageData[imageData.Length-3]:X2} {imageData[imageData.Length-2]:X2} {imageData[imageData.Length-1]:X2}");
            }

            // בדיקה אם הנתונים מתחילים ומסתיימים ב-JPEG markers
            bool hasJpegStart = imageData.Length >= 2 && imageData[0] == 0xFF && imageData[1] == 0xD8;
            // hasJpegStart tests for the JPEG start-of-image marker FF D8 at offset 0 and is false
            // for fewer than two bytes.
            bool hasJpegEnd = false;

            // חיפוש בסוף הקובץ (כפי שה-CompleteImage מצפה)
            if (imageData.Length >= 2)
            {
                // Only the last ten bytes are searched for the end-of-image marker FF D9, which
                // allows a few trailing bytes after it. For 100 bytes, i runs 90 to 98, checking
                // pairs (90,91) through (98,99). For 5 bytes, Math.Max clamps the start to 0 and i
                // runs 0 to 3. CheckImageCompleteness uses the same scan.
                for (int i = Math.Max(0, imageData.Length - 10); i < imageData.Length - 1; i++)
                {
                    if (imageData[i] == 0xFF && imageData[i + 1] == 0xD9)
                    {
                        hasJpegEnd = true;
                        break;
                    }
                }
            }

            // These marker results are logged now and reused in the catch below to explain a
            // decode failure.
            Device_OnLog($"[🔗 EDA] 🔍 JPEG Start (FF D8): {(hasJpegStart ? "✅ יש" : "❌ חסר")}");
            Device_OnLog($"[🔗 EDA] 🔍 JPEG End (FF D9): {(hasJpegEnd ? "✅ יש" : "❌ חסר")}");

            // שמירת נתונים גולמיים לצורך בדיקה
            string rawFilename = $"Snapshots/EDA/RAW_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}_data.bin";
            // The raw bytes are saved in their own try, before decoding, so they are on disk even
            // when display fails; the catch below points the user to this file. The RAW_ prefix
            // and .bin extension keep the file apart from decoded snapshots.
            try
            {
                // The folder is created again here in case it was removed after startup.
                Directory.CreateDirectory("Snapshots/EDA");
                File.WriteAllBytes(rawFilename, imageData);
                Device_OnLog($"[🔗 EDA] 📁 נתונים גולמיים נשמרו ל: {rawFilename}");
            }
            catch (Exception ex)
            {
                Device_OnLog($"[🔗 EDA] ❌ שגיאה בשמירת נתונים גולמיים: {ex.Message}");
            }

            // תמיד נסה להציג את התמונה, גם אם חסרים markers
            try
            {
                // This uses the same copy-then-dispose pattern as the MDSM-22 handler, so picEda
                // does not depend on the disposed stream.
                using (MemoryStream ms = new MemoryStream(imageData))
                {
                    using (var img = Image.FromStream(ms))
                    {
                        if (picEda.Image != null)
                            picEda.Image.Dispose();

                        picEda.Image = new Bitmap(img);
                    }
                }

                // עדכון סטטוס
                if (CheckImageCompleteness(imageData))
                {
                    // A decoded image with FF D9 in its last ten bytes is labelled green. Decoding
                    // can succeed without that marker; such an image is still shown but labelled
                    // orange and logged as cut.
                    lblEdaImageSize.Text = $"גודל: {imageData.Length:N0} bytes ✅";
                    lblEdaImageSize.ForeColor = Color.Green;
                    Device_OnLog($"[🔗 EDA] 💾 תמונה שלמה: {imageData.Length:N0} bytes");
                }
                else
                {
                    lblEdaImageSize.Text = $"גודל: {imageData.Length:N0} bytes ⚠️ חתוכה";
                    lblEdaImageSize.ForeColor = Color.Orange;
                    Device_OnLog($"[🔗 EDA] ⚠️ תמונה חתוכה: {imageData.Length:N0} bytes");
                }

                // The .jpg is written only after a successful decode, and an image flagged as cut
                // is saved under this name too.
                string filename = $"Snapshots/EDA/{DateTime.Now:yyyy-MM-dd_HH-mm-ss}_snapshot.jpg";
                File.WriteAllBytes(filename, imageData);
                Device_OnLog($"[🔗 EDA] 📁 תמונה נשמרה ל: {filename}");

                // השוואה
                if (lastMdsm22Image != null)
                {
                    // This logs only the absolute size gap against the latest MDSM-22 image, e.g.
                    // 20,480 and 19,968 bytes give 512. Equal sizes, or no MDSM-22 image yet, log
                    // nothing.
                    int diff = Math.Abs(lastMdsm22Image.Length - imageData.Length);
                    if (diff > 0)
                    {
                        Device_OnLog($"[📊 השוואה] הפרש גודל: {diff:N0} bytes");
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the exception type and a hint for each missing marker, then names the raw
                // file saved above for inspection. picEda keeps its previous image.
                Device_OnLog($"[🔗 EDA] ❌ שגיאה בהצגת תמונה: {ex.Message}");
                Device_OnLog($"[🔗 EDA] ❌ פרטי שגיאה: {ex.GetType().Name}");
                
                if (!hasJpegStart)
                {
                    Device_OnLog($"[🔗 EDA] 💡 הנתונים לא מתחילים ב-JPEG marker (FF D8)");
                }
                if (!hasJpegEnd)
                {
                    Device_OnLog($"[🔗 EDA] 💡 הנתונים לא מסתיימים ב-JPEG marker (FF D9)");
                }
                
                lblEdaImageSize.Text = "שגיאה בתמונה ❌";
                lblEdaImageSize.ForeColor = Color.Red;
                Device_OnLog($"[🔗 EDA] 📁 בדוק את הקובץ הגולמי: {rawFilename}");
            }
        }

        private void Eda_OnCompleteImageReceived(byte[] completeImage)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Eda_OnCompleteImageReceived(completeImage)));
                return;
            }

            // Like Eda_OnSnapshotComplete, this overwrites lastEdaImage, so the compare window
            // uses whichever EDA path finished last.
            lastEdaImage = completeImage;
            lastEdaImageTime = DateTime.Now;

            Device_OnLog($"[🔗 EDA] 🎉 תמונה שלמה מ-{completeImage.Length:N0} bytes");
            
            // דיבוג: הדפס את ה-4 bytes הראשונים והאחרונים
            if (completeImage.Length >= 4)
            {
                Device_OnLog($"[🔗 EDA] 🔍 4 bytes ראשונים: {completeImage[0]:X2} {completeImage[1]:X2} {completeImage[2]:X2} {completeImage[3]:X2}");
                Device_OnLog($"[🔗 EDA] 🔍 4 bytes אחרונים: {completeImage[completeImage.Length-4]:X2} {completeImage[completeImage.Length-3]:X2} {completeImage[completeImage.Length-2]:X2} {completeImage[completeImage.Length-1]:X2}");
            }

            // בדיקה אם הנתונים מתחילים ומסתיימים ב-JPEG markers
            bool hasJpegStart = completeImage.Length >= 2 && completeImage[0] == 0xFF && completeImage[1] == 0xD8;
            bool hasJpegEnd = false;

            // חיפוש בסוף הקובץ (כפי שה-CompleteImage מצפה)
            if (completeImage.Length >= 2)
            {
                for (int i = Math.Max(0, completeImage.Length - 10); i < completeImage.Length - 1; i++)
                {
                    if (completeImage[i] == 0xFF && completeImage[i + 1] == 0xD9)
                    {
                        hasJpegEnd = true;
                        break;
                    }
                }
            }

            Device_OnLog($"[🔗 EDA] 🔍 JPEG Start (FF D8): {(hasJpegStart ? "✅ יש" : "❌ חסר")}");
            Device_OnLog($"[🔗 EDA] 🔍 JPEG End (FF D9): {(hasJpegEnd ? "✅ יש" : "❌ חסר")}");

            // שמירת נתונים גולמיים לצורך בדיקה
            string rawFilename = $"Snapshots/EDA/MULTIPACKET_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}_complete.bin";
            // The raw copy gets a MULTIPACKET_ prefix so it can be told apart from RAW_ dumps of
            // single-packet data.
            try
            {
                Directory.CreateDirectory("Snapshots/EDA");
                File.WriteAllBytes(rawFilename, completeImage);
                Device_OnLog($"[🔗 EDA] 📁 תמונה שלמה נשמרה ל: {rawFilename}");
            }
            catch (Exception ex)
            {
                Device_OnLog($"[🔗 EDA] ❌ שגיאה בשמירת תמונה: {ex.Message}");
            }

            // תמיד נסה להציג את התמונה
            try
            {
                using (MemoryStream ms = new MemoryStream(completeImage))
                {
                    using (var img = Image.FromStream(ms))
                    {
                        if (picEda.Image != null)
                            picEda.Image.Dispose();

                        picEda.Image = new Bitmap(img);
                    }
                }

                // Unlike the single-packet path, a successful decode here is always labelled
                // green. The end-marker result appears only in the log above.
                lblEdaImageSize.Text = $"גודל: {completeImage.Length:N0} bytes ✅";
                lblEdaImageSize.ForeColor = Color.Green;
                Device_OnLog($"[🔗 EDA] 💾 תמונה הוצגה בהצלחה!");

                // איפוס progress bar
                progressEda.Value = 0;
                // Progress is reset only after a successful display; on failure the bar keeps the
                // last part number it reached.
                lblEdaProgress.Text = "ממתין לתמונה...";

                // The _multipacket suffix separates these files from single-packet snapshots. They
                // share the same one-second naming, so files written within the same second
                // overwrite each other.
                string filename = $"Snapshots/EDA/{DateTime.Now:yyyy-MM-dd_HH-mm-ss}_multipacket.jpg";
                File.WriteAllBytes(filename, completeImage);
                Device_OnLog($"[🔗 EDA] 📁 JPEG נשמר ל: {filename}");

                // השוואה
                if (lastMdsm22Image != null)
                {
                    int diff = Math.Abs(lastMdsm22Image.Length - completeImage.Length);
                    if (diff > 0)
                    {
                        Device_OnLog($"[📊 השוואה] הפרש גודל: {diff:N0} bytes");
                    }
                }
            }
            catch (Exception ex)
            {
                Device_OnLog($"[🔗 EDA] ❌ שגיאה בהצגת תמונה: {ex.Message}");
                Device_OnLog($"[🔗 EDA] ❌ פרטי שגיאה: {ex.GetType().Name}");
                
                if (!hasJpegStart)
                {
                    Device_OnLog($"[🔗 EDA] 💡 הנתונים לא מתחילים ב-JPEG marker (FF D8)");
                }
                if (!hasJpegEnd)
                {
                    Device_OnLog($"[🔗 EDA] 💡 הנתונים לא מסתיימים ב-JPEG marker (FF D9)");
                }
                
                lblEdaImageSize.Text = "שגיאה בתמונה ❌";
                lblEdaImageSize.ForeColor = Color.Red;
                Device_OnLog($"[🔗 EDA] 📁 בדוק את הקובץ הגולמי: {rawFilename}");
            }
        }

        // ========================================
        // Helper Methods
        // ========================================
        private void UpdateDsmIndicators(byte dsmEvent, params Label[] indicators)
        {
            // Each of the first five labels maps to one bit of dsmEvent, from 0x01 for
            // indicators[0] to 0x10 for indicators[4]. A set bit paints the label red and a clear
            // bit light gray. For example, 0x05 (binary 00101) turns indicators 0 and 2 red and
            // the other three gray. Bits above 0x10 are ignored, and fewer than five labels leaves
            // every label unchanged.
            if (indicators.Length >= 5)
            {
                indicators[0].BackColor = (dsmEvent & 0x01) != 0 ? Color.Red : Color.LightGray;
                indicators[1].BackColor = (dsmEvent & 0x02) != 0 ? Color.Red : Color.LightGray;
                indicators[2].BackColor = (dsmEvent & 0x04) != 0 ? Color.Red : Color.LightGray;
                indicators[3].BackColor = (dsmEvent & 0x08) != 0 ? Color.Red : Color.LightGray;
                indicators[4].BackColor = (dsmEvent & 0x10) != 0 ? Color.Red : Color.LightGray;
            }
        }

        /// <summary>
        /// Returns true when an FF D9 end-of-image pair starts within the last ten bytes, the same
        /// window the EDA handlers scan. For a 12-byte array, i runs 2 to 10; fewer than two bytes
        /// gives false. The start marker is not checked here.
        /// </summary>
        private bool CheckImageCompleteness(byte[] imageData)
        {
            if (imageData.Length < 2)
                return false;

            for (int i = Math.Max(0, imageData.Length - 10); i < imageData.Length - 1; i++)
            {
                if (imageData[i] == 0xFF && imageData[i + 1] == 0xD9)
                {
                    return true;
                }
            }

            return false;
        }

        private void UpdateConnectionState(DeviceConnection device, bool connected)
        {
            // A reference comparison picks the tab; any other DeviceConnection instance changes
            // nothing.
            if (device == mdsm22Device)
            {
                btnMdsm22Connect.Enabled = !connected;
                btnMdsm22Disconnect.Enabled = connected;
                // When connected, the two tabs use different status text and colours: blue for
                // MDSM-22 and green for EDA. Both use gray when disconnected.
                lblMdsm22Status.Text = connected ? "● מאזין" : "○ מנותק";
                lblMdsm22Status.ForeColor = connected ? Color.Blue : Color.Gray;
            }
            else if (device == edaDevice)
            {
                btnEdaConnect.Enabled = !connected;
                btnEdaDisconnect.Enabled = connected;
                lblEdaStatus.Text = connected ? "● מחובר (מנהל)" : "○ מנותק";
                lblEdaStatus.ForeColor = connected ? Color.Green : Color.Gray;
            }
        }

        // ========================================
        // Button Events - MDSM-22
        // ========================================
        private void btnMdsm22Connect_Click(object sender, EventArgs e)
        {
            // An empty port list, or no choice made, leaves SelectedItem null and lands here
            // before any parse or connect.
            if (cmbMdsm22Port.SelectedItem == null)
            {
                MessageBox.Show("נא לבחור פורט COM", "שגיאה", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string port = cmbMdsm22Port.SelectedItem.ToString();
            // The baud combo is a DropDownList preset to 115200 by InitializeUI, so it holds one
            // of the designer's numeric strings.
            int baud = int.Parse(cmbMdsm22Baud.SelectedItem.ToString());

            // The UI switches to connected only when Connect returns true; otherwise the buttons
            // stay in the disconnected state.
            if (mdsm22Device.Connect(port, baud))
            {
                UpdateConnectionState(mdsm22Device, true);
            }
        }

        private void btnMdsm22Disconnect_Click(object sender, EventArgs e)
        {
            // The UI is set back to disconnected without checking how Disconnect went.
            mdsm22Device.Disconnect();
            UpdateConnectionState(mdsm22Device, false);
        }

        private void btnMdsm22Save_Click(object sender, EventArgs e)
        {
            // This checks the displayed picture, not lastMdsm22Image, so nothing can be saved
            // after Clear or before the first image decodes.
            if (picMdsm22.Image == null)
            {
                MessageBox.Show("אין תמונה להציג", "שגיאה", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "JPEG Image|*.jpg";
                sfd.FileName = $"MDSM22_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.jpg";

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // Image.Save re-encodes the displayed Bitmap as JPEG, so this file is not a
                    // byte copy of what the device sent. The automatic copy under Snapshots is.
                    picMdsm22.Image.Save(sfd.FileName, ImageFormat.Jpeg);
                    Device_OnLog($"[🔗 MDSM-22] 📁 תמונה נשמרה ל: {sfd.FileName}");
                }
            }
        }

        private void btnMdsm22Clear_Click(object sender, EventArgs e)
        {
            // Clearing the display leaves lastMdsm22Image and its time as they are, so the compare
            // window still shows the last image.
            picMdsm22.Image = null;
            progressMdsm22.Value = 0;
            lblMdsm22Progress.Text = "תמונה: 0/0";
            lblMdsm22ImageSize.Text = "גודל: -";
            // Also asks the device object to reset its image stream, so the next image starts
            // fresh on that side.
            mdsm22Device.ResetImageStream();
        }

        // ========================================
        // Button Events - EDA
        // ========================================
        private void btnEdaConnect_Click(object sender, EventArgs e)
        {
            if (cmbEdaPort.SelectedItem == null)
            {
                MessageBox.Show("נא לבחור פורט COM", "שגיאה", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string port = cmbEdaPort.SelectedItem.ToString();
            int baud = int.Parse(cmbEdaBaud.SelectedItem.ToString());

            // As on the MDSM-22 tab, the buttons flip to connected only when Connect reports
            // success.
            if (edaDevice.Connect(port, baud))
            {
                UpdateConnectionState(edaDevice, true);
            }
        }

        private void btnEdaDisconnect_Click(object sender, EventArgs e)
        {
            edaDevice.Disconnect();
            UpdateConnectionState(edaDevice, false);
        }

        private void btnEdaSave_Click(object sender, EventArgs e)
        {
            if (picEda.Image == null)
            {
                MessageBox.Show("אין תמונה להציג", "שגיאה", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "JPEG Image|*.jpg";
                sfd.FileName = $"EDA_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.jpg";

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // Like the MDSM-22 save, this re-encodes the displayed Bitmap rather than
                    // writing the received bytes.
                    picEda.Image.Save(sfd.FileName, ImageFormat.Jpeg);
                    Device_OnLog($"[🎧 EDA] 📁 תמונה נשמרה ל: {sfd.FileName}");
                }
            }
        }

        private void btnEdaClear_Click(object sender, EventArgs e)
        {
            // As on the MDSM-22 tab, lastEdaImage and its time survive the clear.
            picEda.Image = null;
            progressEda.Value = 0;
            lblEdaProgress.Text = "תמונה: 0/0";
            lblEdaImageSize.Text = "גודל: -";
            edaDevice.ResetImageStream();
        }

        // ========================================
        // Compare Images
        // ========================================
        private void btnCompare_Click(object sender, EventArgs e)
        {
            // The window opens when at least one side has an image; a missing side leaves its
            // picture and info box empty.
            if (lastMdsm22Image == null && lastEdaImage == null)
            {
                MessageBox.Show("אין תמונות להשוות", "שגיאה", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // A new form is built on every click, and nothing from it is kept between clicks.
            Form compareForm = new Form();
            compareForm.Text = "השוואת תמונות - MDSM-22 vs EDA";
            compareForm.Size = new Size(1200, 700);
            compareForm.StartPosition = FormStartPosition.CenterScreen;
            compareForm.RightToLeft = RightToLeft.Yes;
            compareForm.RightToLeftLayout = true;

            // Layout
            var panel = new TableLayoutPanel();
            // Two equal columns (column 0 for MDSM-22, column 1 for EDA) over three rows: a
            // 40-pixel header, the pictures filling the remaining height, and a 100-pixel info
            // row.
            panel.Dock = DockStyle.Fill;
            panel.ColumnCount = 2;
            panel.RowCount = 3;
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 100F));

            // Headers
            var lblMdsm = new Label();
            lblMdsm.Text = "MDSM-22 (חיבור ישיר)";
            lblMdsm.Font = new Font(lblMdsm.Font.FontFamily, 14, FontStyle.Bold);
            lblMdsm.TextAlign = ContentAlignment.MiddleCenter;
            lblMdsm.Dock = DockStyle.Fill;
            lblMdsm.BackColor = Color.LightBlue;
            panel.Controls.Add(lblMdsm, 0, 0);

            var lblEda = new Label();
            lblEda.Text = "EDA (האזנה)";
            lblEda.Font = new Font(lblEda.Font.FontFamily, 14, FontStyle.Bold);
            lblEda.TextAlign = ContentAlignment.MiddleCenter;
            lblEda.Dock = DockStyle.Fill;
            lblEda.BackColor = Color.LightGreen;
            panel.Controls.Add(lblEda, 1, 0);

            // Images
            var picMdsm = new PictureBox();
            picMdsm.Dock = DockStyle.Fill;
            picMdsm.SizeMode = PictureBoxSizeMode.Zoom;
            picMdsm.BorderStyle = BorderStyle.FixedSingle;
            if (lastMdsm22Image != null)
            {
                // The bytes are kept even when they failed to decode on receipt, so a picture that
                // still does not decode is left empty and its info below still shows.
                try
                {
                    using (MemoryStream ms = new MemoryStream(lastMdsm22Image))
                    {
                        using (var img = Image.FromStream(ms))
                        {
                            picMdsm.Image = new Bitmap(img);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Device_OnLog($"[🔗 MDSM-22] ❌ שגיאה בהצגת תמונה: {ex.Message}");
                }
            }
            panel.Controls.Add(picMdsm, 0, 1);

            var picEda = new PictureBox();
            picEda.Dock = DockStyle.Fill;
            picEda.SizeMode = PictureBoxSizeMode.Zoom;
            picEda.BorderStyle = BorderStyle.FixedSingle;
            if (lastEdaImage != null)
            {
                try
                {
                    using (MemoryStream ms = new MemoryStream(lastEdaImage))
                    {
                        using (var img = Image.FromStream(ms))
                        {
                            picEda.Image = new Bitmap(img);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Device_OnLog($"[🔗 EDA] ❌ שגיאה בהצגת תמונה: {ex.Message}");
                }
            }
            panel.Controls.Add(picEda, 1, 1);

            // Info
            var txtMdsmInfo = new TextBox();
            txtMdsmInfo.Multiline = true;
            txtMdsmInfo.Dock = DockStyle.Fill;
            txtMdsmInfo.ReadOnly = true;
            txtMdsmInfo.BackColor = Color.White;
            if (lastMdsm22Image != null)
            {
                // Completeness and the JPEG End line both come from the same
                // CheckImageCompleteness result, so they always agree. JPEG Start is tested inline
                // on the first two bytes.
                bool complete = CheckImageCompleteness(lastMdsm22Image);
                txtMdsmInfo.Text = $"גודל: {lastMdsm22Image.Length:N0} bytes\r\n" +
                                   $"זמן: {lastMdsm22ImageTime:HH:mm:ss.fff}\r\n" +
                                   $"שלמות: {(complete ? "✅ שלמה" : "❌ חתוכה")}\r\n" +
                                   $"JPEG Start: {(lastMdsm22Image.Length >= 2 && lastMdsm22Image[0] == 0xFF && lastMdsm22Image[1] == 0xD8 ? "✅" : "❌")}\r\n" +
                                   $"JPEG End: {(complete ? "✅" : "❌")}";
            }
            panel.Controls.Add(txtMdsmInfo, 0, 2);

            var txtEdaInfo = new TextBox();
            txtEdaInfo.Multiline = true;
            txtEdaInfo.Dock = DockStyle.Fill;
            txtEdaInfo.ReadOnly = true;
            txtEdaInfo.BackColor = Color.White;
            if (lastEdaImage != null)
            {
                bool complete = CheckImageCompleteness(lastEdaImage);
                txtEdaInfo.Text = $"גודל: {lastEdaImage.Length:N0} bytes\r\n" +
                                  $"זמן: {lastEdaImageTime:HH:mm:ss.fff}\r\n" +
                                  $"שלמות: {(complete ? "✅ שלמה" : "❌ חתוכה")}\r\n" +
                                  $"JPEG Start: {(lastEdaImage.Length >= 2 && lastEdaImage[0] == 0xFF && lastEdaImage[1] == 0xD8 ? "✅" : "❌")}\r\n" +
                                  $"JPEG End: {(complete ? "✅" : "❌")}";

                if (lastMdsm22Image != null)
                {
                    // sizeDiff is MDSM-22 minus EDA, so a positive value means the EDA image is
                    // smaller: 20,480 and 19,968 give 512 and the smaller-EDA line. A negative
                    // value adds the larger-EDA line with its absolute value, and zero adds
                    // neither.
                    int sizeDiff = lastMdsm22Image.Length - lastEdaImage.Length;
                    // timeDiff is EDA time minus MDSM-22 time, so it is positive when the EDA
                    // image arrived later; it is shown in whole milliseconds.
                    TimeSpan timeDiff = lastEdaImageTime - lastMdsm22ImageTime;

                    txtEdaInfo.Text += $"\r\n\r\nהשוואה:\r\n" +
                                       $"הפרש גודל: {Math.Abs(sizeDiff):N0} bytes\r\n" +
                                       $"הפרש זמן: {timeDiff.TotalMilliseconds:F0} ms";

                    if (sizeDiff > 0)
                        txtEdaInfo.Text += $"\r\n⚠️ EDA קטנה ב-{sizeDiff:N0} bytes";
                    else if (sizeDiff < 0)
                        txtEdaInfo.Text += $"\r\n⚠️ EDA גדולה ב-{Math.Abs(sizeDiff):N0} bytes";
                }
            }
            panel.Controls.Add(txtEdaInfo, 1, 2);

            compareForm.Controls.Add(panel);
            // Shown modally, so the main form waits here until the compare window is closed; a
            // closed modal form is not disposed on its own, nor are the Bitmaps copied into it.
            compareForm.ShowDialog();
            picMdsm.Image?.Dispose();
            picEda.Image?.Dispose();
            compareForm.Dispose();
        }

        // ========================================
        // Form Events
        // ========================================
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close of the main form and disconnects both links, whether or not
            // either was connected.
            mdsm22Device?.Disconnect();
            edaDevice?.Disconnect();
        }

        private void btnClearLog_Click(object sender, EventArgs e)
        {
            txtLog.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            // This is the standard form disposal pattern: components is disposed only on an
            // explicit Dispose, then the base form disposes its child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds every control at fixed pixel positions, wires the Click and FormClosing handlers,
        /// and brackets the work with SuspendLayout and ResumeLayout so layout runs once at the
        /// end. Both baud combos are DropDownList with string items, and both Disconnect buttons
        /// start disabled, matching the state UpdateConnectionState sets later. The form and tab
        /// control use right-to-left layout, with the tabs docked to the top and the log box below
        /// them.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabMdsm22 = new System.Windows.Forms.TabPage();

            // MDSM-22 Tab controls
            this.lblMdsm22Port = new System.Windows.Forms.Label();
            this.cmbMdsm22Port = new System.Windows.Forms.ComboBox();
            this.lblMdsm22Baud = new System.Windows.Forms.Label();
            this.cmbMdsm22Baud = new System.Windows.Forms.ComboBox();
            this.btnMdsm22Connect = new System.Windows.Forms.Button();
            this.btnMdsm22Disconnect = new System.Windows.Forms.Button();
            this.lblMdsm22Status = new System.Windows.Forms.Label();
            this.picMdsm22 = new System.Windows.Forms.PictureBox();
            this.progressMdsm22 = new System.Windows.Forms.ProgressBar();
            this.lblMdsm22Progress = new System.Windows.Forms.Label();
            this.lblMdsm22ImageSize = new System.Windows.Forms.Label();
            this.grpMdsm22Status = new System.Windows.Forms.GroupBox();
            this.lblMdsm22Speed = new System.Windows.Forms.Label();
            this.lblMdsm22Driver = new System.Windows.Forms.Label();
            this.grpMdsm22Dsm = new System.Windows.Forms.GroupBox();
            this.lblDrowsinessText = new System.Windows.Forms.Label();
            this.lblMdsm22Drowsiness = new System.Windows.Forms.Label();
            this.lblDistractionText = new System.Windows.Forms.Label();
            this.lblMdsm22Distraction = new System.Windows.Forms.Label();
            this.lblPhoneText = new System.Windows.Forms.Label();
            this.lblMdsm22Phone = new System.Windows.Forms.Label();
            this.lblSmokingText = new System.Windows.Forms.Label();
            this.lblMdsm22Smoking = new System.Windows.Forms.Label();
            this.lblYawningText = new System.Windows.Forms.Label();
            this.lblMdsm22Yawning = new System.Windows.Forms.Label();
            this.btnMdsm22Request = new System.Windows.Forms.Button();
            this.btnMdsm22Save = new System.Windows.Forms.Button();
            this.btnMdsm22Clear = new System.Windows.Forms.Button();

            // EDA Tab
            this.tabEda = new System.Windows.Forms.TabPage();
            this.lblEdaPort = new System.Windows.Forms.Label();
            this.cmbEdaPort = new System.Windows.Forms.ComboBox();
            this.lblEdaBaud = new System.Windows.Forms.Label();
            this.cmbEdaBaud = new System.Windows.Forms.ComboBox();
            this.btnEdaConnect = new System.Windows.Forms.Button();
            this.btnEdaDisconnect = new System.Windows.Forms.Button();
            this.lblEdaStatus = new System.Windows.Forms.Label();
            this.lblEdaInfo = new System.Windows.Forms.Label();
            this.picEda = new System.Windows.Forms.PictureBox();
            this.progressEda = new System.Windows.Forms.ProgressBar();
            this.lblEdaProgress = new System.Windows.Forms.Label();
            this.lblEdaImageSize = new System.Windows.Forms.Label();
            this.grpEdaInfo = new System.Windows.Forms.GroupBox();
            this.lblEdaInfoText = new System.Windows.Forms.Label();
            this.btnEdaSave = new System.Windows.Forms.Button();
            this.btnEdaClear = new System.Windows.Forms.Button();

            // Common controls
            this.txtLog = new System.Windows.Forms.TextBox();
            this.btnClearLog = new System.Windows.Forms.Button();
            this.btnCompare = new System.Windows.Forms.Button();

            this.tabControl.SuspendLayout();
            this.tabMdsm22.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picMdsm22)).BeginInit();
            this.grpMdsm22Status.SuspendLayout();
            this.grpMdsm22Dsm.SuspendLayout();
            this.tabEda.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picEda)).BeginInit();
            this.grpEdaInfo.SuspendLayout();
            this.SuspendLayout();

            // tabControl
            this.tabControl.Controls.Add(this.tabMdsm22);
            this.tabControl.Controls.Add(this.tabEda);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.tabControl.RightToLeftLayout = true;
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(857, 477);
            this.tabControl.TabIndex = 0;

            // ========================================
            // tabMdsm22
            // ========================================
            this.tabMdsm22.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tabMdsm22.Controls.Add(this.lblMdsm22Port);
            this.tabMdsm22.Controls.Add(this.cmbMdsm22Port);
            this.tabMdsm22.Controls.Add(this.lblMdsm22Baud);
            this.tabMdsm22.Controls.Add(this.cmbMdsm22Baud);
            this.tabMdsm22.Controls.Add(this.btnMdsm22Connect);
            this.tabMdsm22.Controls.Add(this.btnMdsm22Disconnect);
            this.tabMdsm22.Controls.Add(this.lblMdsm22Status);
            this.tabMdsm22.Controls.Add(this.picMdsm22);
            this.tabMdsm22.Controls.Add(this.progressMdsm22);
            this.tabMdsm22.Controls.Add(this.lblMdsm22Progress);
            this.tabMdsm22.Controls.Add(this.lblMdsm22ImageSize);
            this.tabMdsm22.Controls.Add(this.grpMdsm22Status);
            this.tabMdsm22.Controls.Add(this.grpMdsm22Dsm);
            this.tabMdsm22.Controls.Add(this.btnMdsm22Request);
            this.tabMdsm22.Controls.Add(this.btnMdsm22Save);
            this.tabMdsm22.Controls.Add(this.btnMdsm22Clear);
            this.tabMdsm22.Location = new System.Drawing.Point(4, 22);
            this.tabMdsm22.Name = "tabMdsm22";
            this.tabMdsm22.Padding = new System.Windows.Forms.Padding(3);
            this.tabMdsm22.Size = new System.Drawing.Size(849, 451);
            this.tabMdsm22.TabIndex = 0;
            this.tabMdsm22.Text = "MDSM-22 Monitor (רק מאזין - Tap)";

            // lblMdsm22Port
            this.lblMdsm22Port.Location = new System.Drawing.Point(771, 13);
            this.lblMdsm22Port.Name = "lblMdsm22Port";
            this.lblMdsm22Port.Size = new System.Drawing.Size(69, 17);
            this.lblMdsm22Port.TabIndex = 0;
            this.lblMdsm22Port.Text = "פורט COM:";

            // cmbMdsm22Port
            this.cmbMdsm22Port.Location = new System.Drawing.Point(686, 10);
            this.cmbMdsm22Port.Name = "cmbMdsm22Port";
            this.cmbMdsm22Port.Size = new System.Drawing.Size(78, 21);
            this.cmbMdsm22Port.TabIndex = 1;

            // lblMdsm22Baud
            this.lblMdsm22Baud.Location = new System.Drawing.Point(651, 13);
            this.lblMdsm22Baud.Name = "lblMdsm22Baud";
            this.lblMdsm22Baud.Size = new System.Drawing.Size(34, 17);
            this.lblMdsm22Baud.TabIndex = 2;
            this.lblMdsm22Baud.Text = "קצב:";

            // cmbMdsm22Baud
            this.cmbMdsm22Baud.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMdsm22Baud.Items.AddRange(new object[] { "9600", "19200", "115200" });
            this.cmbMdsm22Baud.Location = new System.Drawing.Point(557, 10);
            this.cmbMdsm22Baud.Name = "cmbMdsm22Baud";
            this.cmbMdsm22Baud.Size = new System.Drawing.Size(86, 21);
            this.cmbMdsm22Baud.TabIndex = 3;

            // btnMdsm22Connect
            this.btnMdsm22Connect.Location = new System.Drawing.Point(463, 9);
            this.btnMdsm22Connect.Name = "btnMdsm22Connect";
            this.btnMdsm22Connect.Size = new System.Drawing.Size(86, 23);
            this.btnMdsm22Connect.TabIndex = 4;
            this.btnMdsm22Connect.Text = "התחבר";
            this.btnMdsm22Connect.UseVisualStyleBackColor = true;
            this.btnMdsm22Connect.Click += new System.EventHandler(this.btnMdsm22Connect_Click);

            // btnMdsm22Disconnect
            this.btnMdsm22Disconnect.Enabled = false;
            this.btnMdsm22Disconnect.Location = new System.Drawing.Point(369, 9);
            this.btnMdsm22Disconnect.Name = "btnMdsm22Disconnect";
            this.btnMdsm22Disconnect.Size = new System.Drawing.Size(86, 23);
            this.btnMdsm22Disconnect.TabIndex = 5;
            this.btnMdsm22Disconnect.Text = "נתק";
            this.btnMdsm22Disconnect.UseVisualStyleBackColor = true;
            this.btnMdsm22Disconnect.Click += new System.EventHandler(this.btnMdsm22Disconnect_Click);

            // lblMdsm22Status
            this.lblMdsm22Status.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.lblMdsm22Status.ForeColor = System.Drawing.Color.Gray;
            this.lblMdsm22Status.Location = new System.Drawing.Point(274, 13);
            this.lblMdsm22Status.Name = "lblMdsm22Status";
            this.lblMdsm22Status.Size = new System.Drawing.Size(86, 17);
            this.lblMdsm22Status.TabIndex = 6;
            this.lblMdsm22Status.Text = "○ מנותק";

            // picMdsm22
            this.picMdsm22.BackColor = System.Drawing.Color.Black;
            this.picMdsm22.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picMdsm22.Location = new System.Drawing.Point(17, 43);
            this.picMdsm22.Name = "picMdsm22";
            this.picMdsm22.Size = new System.Drawing.Size(549, 312);
            this.picMdsm22.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picMdsm22.TabIndex = 7;
            this.picMdsm22.TabStop = false;

            // progressMdsm22
            this.progressMdsm22.Location = new System.Drawing.Point(17, 364);
            this.progressMdsm22.Name = "progressMdsm22";
            this.progressMdsm22.Size = new System.Drawing.Size(549, 20);
            this.progressMdsm22.TabIndex = 8;

            // lblMdsm22Progress
            this.lblMdsm22Progress.Location = new System.Drawing.Point(17, 390);
            this.lblMdsm22Progress.Name = "lblMdsm22Progress";
            this.lblMdsm22Progress.Size = new System.Drawing.Size(171, 17);
            this.lblMdsm22Progress.TabIndex = 9;
            this.lblMdsm22Progress.Text = "תמונה: 0/0";

            // lblMdsm22ImageSize
            this.lblMdsm22ImageSize.Location = new System.Drawing.Point(197, 390);
            this.lblMdsm22ImageSize.Name = "lblMdsm22ImageSize";
            this.lblMdsm22ImageSize.Size = new System.Drawing.Size(257, 17);
            this.lblMdsm22ImageSize.TabIndex = 10;
            this.lblMdsm22ImageSize.Text = "גודל: -";

            // grpMdsm22Status
            this.grpMdsm22Status.Controls.Add(this.lblMdsm22Speed);
            this.grpMdsm22Status.Controls.Add(this.lblMdsm22Driver);
            this.grpMdsm22Status.Location = new System.Drawing.Point(583, 43);
            this.grpMdsm22Status.Name = "grpMdsm22Status";
            this.grpMdsm22Status.Size = new System.Drawing.Size(257, 104);
            this.grpMdsm22Status.TabIndex = 11;
            this.grpMdsm22Status.TabStop = false;
            this.grpMdsm22Status.Text = "סטטוס";

            // lblMdsm22Speed
            this.lblMdsm22Speed.Location = new System.Drawing.Point(9, 22);
            this.lblMdsm22Speed.Name = "lblMdsm22Speed";
            this.lblMdsm22Speed.Size = new System.Drawing.Size(240, 17);
            this.lblMdsm22Speed.TabIndex = 0;
            this.lblMdsm22Speed.Text = "מהירות: - km/h";

            // lblMdsm22Driver
            this.lblMdsm22Driver.Location = new System.Drawing.Point(9, 43);
            this.lblMdsm22Driver.Name = "lblMdsm22Driver";
            this.lblMdsm22Driver.Size = new System.Drawing.Size(240, 17);
            this.lblMdsm22Driver.TabIndex = 1;
            this.lblMdsm22Driver.Text = "נהג: -";

            // grpMdsm22Dsm
            this.grpMdsm22Dsm.Controls.Add(this.lblDrowsinessText);
            this.grpMdsm22Dsm.Controls.Add(this.lblMdsm22Drowsiness);
            this.grpMdsm22Dsm.Controls.Add(this.lblDistractionText);
            this.grpMdsm22Dsm.Controls.Add(this.lblMdsm22Distraction);
            this.grpMdsm22Dsm.Controls.Add(this.lblPhoneText);
            this.grpMdsm22Dsm.Controls.Add(this.lblMdsm22Phone);
            this.grpMdsm22Dsm.Controls.Add(this.lblSmokingText);
            this.grpMdsm22Dsm.Controls.Add(this.lblMdsm22Smoking);
            this.grpMdsm22Dsm.Controls.Add(this.lblYawningText);
            this.grpMdsm22Dsm.Controls.Add(this.lblMdsm22Yawning);
            this.grpMdsm22Dsm.Location = new System.Drawing.Point(583, 156);
            this.grpMdsm22Dsm.Name = "grpMdsm22Dsm";
            this.grpMdsm22Dsm.Size = new System.Drawing.Size(257, 104);
            this.grpMdsm22Dsm.TabIndex = 12;
            this.grpMdsm22Dsm.TabStop = false;
            this.grpMdsm22Dsm.Text = "אירועי DSM";

            // Row 1: נמנום, טלפון, פיהוק
            // lblDrowsinessText
            this.lblDrowsinessText.Location = new System.Drawing.Point(208, 22);
            this.lblDrowsinessText.Name = "lblDrowsinessText";
            this.lblDrowsinessText.Size = new System.Drawing.Size(43, 17);
            this.lblDrowsinessText.TabIndex = 0;
            this.lblDrowsinessText.Text = "נמנום:";

            // lblMdsm22Drowsiness
            this.lblMdsm22Drowsiness.BackColor = System.Drawing.Color.LightGray;
            this.lblMdsm22Drowsiness.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblMdsm22Drowsiness.Location = new System.Drawing.Point(173, 22);
            this.lblMdsm22Drowsiness.Name = "lblMdsm22Drowsiness";
            this.lblMdsm22Drowsiness.Size = new System.Drawing.Size(26, 18);
            this.lblMdsm22Drowsiness.TabIndex = 1;

            // lblDistractionText
            this.lblDistractionText.Location = new System.Drawing.Point(208, 43);
            this.lblDistractionText.Name = "lblDistractionText";
            this.lblDistractionText.Size = new System.Drawing.Size(43, 17);
            this.lblDistractionText.TabIndex = 2;
            this.lblDistractionText.Text = "הסחת דעת:";

            // lblMdsm22Distraction
            this.lblMdsm22Distraction.BackColor = System.Drawing.Color.LightGray;
            this.lblMdsm22Distraction.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblMdsm22Distraction.Location = new System.Drawing.Point(173, 43);
            this.lblMdsm22Distraction.Name = "lblMdsm22Distraction";
            this.lblMdsm22Distraction.Size = new System.Drawing.Size(26, 18);
            this.lblMdsm22Distraction.TabIndex = 3;

            // lblPhoneText
            this.lblPhoneText.Location = new System.Drawing.Point(118, 22);
            this.lblPhoneText.Name = "lblPhoneText";
            this.lblPhoneText.Size = new System.Drawing.Size(43, 17);
            this.lblPhoneText.TabIndex = 4;
            this.lblPhoneText.Text = "טלפון:";

            // lblMdsm22Phone
            this.lblMdsm22Phone.BackColor = System.Drawing.Color.LightGray;
            this.lblMdsm22Phone.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblMdsm22Phone.Location = new System.Drawing.Point(83, 22);
            this.lblMdsm22Phone.Name = "lblMdsm22Phone";
            this.lblMdsm22Phone.Size = new System.Drawing.Size(26, 18);
            this.lblMdsm22Phone.TabIndex = 5;

            // lblSmokingText
            this.lblSmokingText.Location = new System.Drawing.Point(118, 43);
            this.lblSmokingText.Name = "lblSmokingText";
            this.lblSmokingText.Size = new System.Drawing.Size(43, 17);
            this.lblSmokingText.TabIndex = 6;
            this.lblSmokingText.Text = "עישון:";

            // lblMdsm22Smoking
            this.lblMdsm22Smoking.BackColor = System.Drawing.Color.LightGray;
            this.lblMdsm22Smoking.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblMdsm22Smoking.Location = new System.Drawing.Point(83, 43);
            this.lblMdsm22Smoking.Name = "lblMdsm22Smoking";
            this.lblMdsm22Smoking.Size = new System.Drawing.Size(26, 18);
            this.lblMdsm22Smoking.TabIndex = 7;

            // lblYawningText
            this.lblYawningText.Location = new System.Drawing.Point(30, 22);
            this.lblYawningText.Name = "lblYawningText";
            this.lblYawningText.Size = new System.Drawing.Size(47, 18);
            this.lblYawningText.TabIndex = 8;
            this.lblYawningText.Text = "פיהוק:";

            // lblMdsm22Yawning
            this.lblMdsm22Yawning.BackColor = System.Drawing.Color.LightGray;
            this.lblMdsm22Yawning.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblMdsm22Yawning.Location = new System.Drawing.Point(4, 23);
            this.lblMdsm22Yawning.Name = "lblMdsm22Yawning";
            this.lblMdsm22Yawning.Size = new System.Drawing.Size(26, 18);
            this.lblMdsm22Yawning.TabIndex = 9;

            // btnMdsm22Request
            this.btnMdsm22Request.Enabled = false;
            this.btnMdsm22Request.Location = new System.Drawing.Point(583, 277);
            this.btnMdsm22Request.Name = "btnMdsm22Request";
            this.btnMdsm22Request.Size = new System.Drawing.Size(120, 30);
            this.btnMdsm22Request.TabIndex = 13;
            this.btnMdsm22Request.Text = "בקש תמונות";
            this.btnMdsm22Request.UseVisualStyleBackColor = true;
            this.btnMdsm22Request.Visible = false;

            // btnMdsm22Save
            this.btnMdsm22Save.Location = new System.Drawing.Point(720, 277);
            this.btnMdsm22Save.Name = "btnMdsm22Save";
            this.btnMdsm22Save.Size = new System.Drawing.Size(120, 30);
            this.btnMdsm22Save.TabIndex = 14;
            this.btnMdsm22Save.Text = "שמור תמונה";
            this.btnMdsm22Save.UseVisualStyleBackColor = true;
            this.btnMdsm22Save.Click += new System.EventHandler(this.btnMdsm22Save_Click);

            // btnMdsm22Clear
            this.btnMdsm22Clear.Location = new System.Drawing.Point(583, 316);
            this.btnMdsm22Clear.Name = "btnMdsm22Clear";
            this.btnMdsm22Clear.Size = new System.Drawing.Size(257, 30);
            this.btnMdsm22Clear.TabIndex = 15;
            this.btnMdsm22Clear.Text = "נקה";
            this.btnMdsm22Clear.UseVisualStyleBackColor = true;
            this.btnMdsm22Clear.Click += new System.EventHandler(this.btnMdsm22Clear_Click);

            // ========================================
            // tabEda
            // ========================================
            this.tabEda.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tabEda.Controls.Add(this.lblEdaPort);
            this.tabEda.Controls.Add(this.cmbEdaPort);
            this.tabEda.Controls.Add(this.lblEdaBaud);
            this.tabEda.Controls.Add(this.cmbEdaBaud);
            this.tabEda.Controls.Add(this.btnEdaConnect);
            this.tabEda.Controls.Add(this.btnEdaDisconnect);
            this.tabEda.Controls.Add(this.lblEdaStatus);
            this.tabEda.Controls.Add(this.lblEdaInfo);
            this.tabEda.Controls.Add(this.picEda);
            this.tabEda.Controls.Add(this.progressEda);
            this.tabEda.Controls.Add(this.lblEdaProgress);
            this.tabEda.Controls.Add(this.lblEdaImageSize);
            this.tabEda.Controls.Add(this.grpEdaInfo);
            this.tabEda.Controls.Add(this.btnEdaSave);
            this.tabEda.Controls.Add(this.btnEdaClear);
            this.tabEda.Location = new System.Drawing.Point(4, 22);
            this.tabEda.Name = "tabEda";
            this.tabEda.Padding = new System.Windows.Forms.Padding(3);
            this.tabEda.Size = new System.Drawing.Size(849, 451);
            this.tabEda.TabIndex = 1;
            this.tabEda.Text = "EDA Manager (PC מנהל - שולח ACK)";

            // lblEdaPort
            this.lblEdaPort.Location = new System.Drawing.Point(771, 13);
            this.lblEdaPort.Name = "lblEdaPort";
            this.lblEdaPort.Size = new System.Drawing.Size(69, 17);
            this.lblEdaPort.TabIndex = 0;
            this.lblEdaPort.Text = "פורט COM:";

            // cmbEdaPort
            this.cmbEdaPort.Location = new System.Drawing.Point(686, 10);
            this.cmbEdaPort.Name = "cmbEdaPort";
            this.cmbEdaPort.Size = new System.Drawing.Size(78, 21);
            this.cmbEdaPort.TabIndex = 1;

            // lblEdaBaud
            this.lblEdaBaud.Location = new System.Drawing.Point(651, 13);
            this.lblEdaBaud.Name = "lblEdaBaud";
            this.lblEdaBaud.Size = new System.Drawing.Size(34, 17);
            this.lblEdaBaud.TabIndex = 2;
            this.lblEdaBaud.Text = "קצב:";

            // cmbEdaBaud
            this.cmbEdaBaud.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbEdaBaud.Items.AddRange(new object[] { "9600", "19200", "115200" });
            this.cmbEdaBaud.Location = new System.Drawing.Point(557, 10);
            this.cmbEdaBaud.Name = "cmbEdaBaud";
            this.cmbEdaBaud.Size = new System.Drawing.Size(86, 21);
            this.cmbEdaBaud.TabIndex = 3;

            // btnEdaConnect
            this.btnEdaConnect.Location = new System.Drawing.Point(463, 9);
            this.btnEdaConnect.Name = "btnEdaConnect";
            this.btnEdaConnect.Size = new System.Drawing.Size(86, 23);
            this.btnEdaConnect.TabIndex = 4;
            this.btnEdaConnect.Text = "התחל האזנה";
            this.btnEdaConnect.UseVisualStyleBackColor = true;
            this.btnEdaConnect.Click += new System.EventHandler(this.btnEdaConnect_Click);

            // btnEdaDisconnect
            this.btnEdaDisconnect.Enabled = false;
            this.btnEdaDisconnect.Location = new System.Drawing.Point(369, 9);
            this.btnEdaDisconnect.Name = "btnEdaDisconnect";
            this.btnEdaDisconnect.Size = new System.Drawing.Size(86, 23);
            this.btnEdaDisconnect.TabIndex = 5;
            this.btnEdaDisconnect.Text = "עצור";
            this.btnEdaDisconnect.UseVisualStyleBackColor = true;
            this.btnEdaDisconnect.Click += new System.EventHandler(this.btnEdaDisconnect_Click);

            // lblEdaStatus
            this.lblEdaStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.lblEdaStatus.ForeColor = System.Drawing.Color.Gray;
            this.lblEdaStatus.Location = new System.Drawing.Point(274, 13);
            this.lblEdaStatus.Name = "lblEdaStatus";
            this.lblEdaStatus.Size = new System.Drawing.Size(86, 17);
            this.lblEdaStatus.TabIndex = 6;
            this.lblEdaStatus.Text = "○ מנותק";

            // lblEdaInfo
            this.lblEdaInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic);
            this.lblEdaInfo.ForeColor = System.Drawing.Color.Blue;
            this.lblEdaInfo.Location = new System.Drawing.Point(17, 13);
            this.lblEdaInfo.Name = "lblEdaInfo";
            this.lblEdaInfo.Size = new System.Drawing.Size(249, 17);
            this.lblEdaInfo.TabIndex = 7;
            this.lblEdaInfo.Text = "👂 מצב האזנה בלבד - EDA שולח ACK, לא המחשב";

            // picEda
            this.picEda.BackColor = System.Drawing.Color.Black;
            this.picEda.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picEda.Location = new System.Drawing.Point(17, 43);
            this.picEda.Name = "picEda";
            this.picEda.Size = new System.Drawing.Size(549, 312);
            this.picEda.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picEda.TabIndex = 8;
            this.picEda.TabStop = false;

            // progressEda
            this.progressEda.Location = new System.Drawing.Point(17, 364);
            this.progressEda.Name = "progressEda";
            this.progressEda.Size = new System.Drawing.Size(549, 20);
            this.progressEda.TabIndex = 9;

            // lblEdaProgress
            this.lblEdaProgress.Location = new System.Drawing.Point(17, 390);
            this.lblEdaProgress.Name = "lblEdaProgress";
            this.lblEdaProgress.Size = new System.Drawing.Size(171, 17);
            this.lblEdaProgress.TabIndex = 10;
            this.lblEdaProgress.Text = "תמונה: 0/0";

            // lblEdaImageSize
            this.lblEdaImageSize.Location = new System.Drawing.Point(197, 390);
            this.lblEdaImageSize.Name = "lblEdaImageSize";
            this.lblEdaImageSize.Size = new System.Drawing.Size(343, 17);
            this.lblEdaImageSize.TabIndex = 11;
            this.lblEdaImageSize.Text = "גודל: -";

            // grpEdaInfo
            this.grpEdaInfo.Controls.Add(this.lblEdaInfoText);
            this.grpEdaInfo.Location = new System.Drawing.Point(583, 43);
            this.grpEdaInfo.Name = "grpEdaInfo";
            this.grpEdaInfo.Size = new System.Drawing.Size(257, 173);
            this.grpEdaInfo.TabIndex = 12;
            this.grpEdaInfo.TabStop = false;
            this.grpEdaInfo.Text = "מידע";

            // lblEdaInfoText
            this.lblEdaInfoText.Location = new System.Drawing.Point(9, 22);
            this.lblEdaInfoText.Name = "lblEdaInfoText";
            this.lblEdaInfoText.Size = new System.Drawing.Size(240, 143);
            this.lblEdaInfoText.TabIndex = 0;
            this.lblEdaInfoText.Text = "מצב: מאזין בלבד\n\n• EDA מקבל נתונים מ-MDSM-22\n• EDA שולח ACK\n• המחשב רק מאזין לקו\n• לא שולח ACK\n\nמטרה: זיהוי חיתוכים בתמונות";

            // btnEdaSave
            this.btnEdaSave.Location = new System.Drawing.Point(720, 234);
            this.btnEdaSave.Name = "btnEdaSave";
            this.btnEdaSave.Size = new System.Drawing.Size(120, 30);
            this.btnEdaSave.TabIndex = 13;
            this.btnEdaSave.Text = "שמור תמונה";
            this.btnEdaSave.UseVisualStyleBackColor = true;
            this.btnEdaSave.Click += new System.EventHandler(this.btnEdaSave_Click);

            // btnEdaClear
            this.btnEdaClear.Location = new System.Drawing.Point(583, 234);
            this.btnEdaClear.Name = "btnEdaClear";
            this.btnEdaClear.Size = new System.Drawing.Size(120, 30);
            this.btnEdaClear.TabIndex = 14;
            this.btnEdaClear.Text = "נקה";
            this.btnEdaClear.UseVisualStyleBackColor = true;
            this.btnEdaClear.Click += new System.EventHandler(this.btnEdaClear_Click);

            // ========================================
            // Common controls
            // ========================================
            // txtLog
            this.txtLog.BackColor = System.Drawing.Color.Black;
            this.txtLog.Font = new System.Drawing.Font("Consolas", 9F);
            this.txtLog.ForeColor = System.Drawing.Color.Lime;
            this.txtLog.Location = new System.Drawing.Point(10, 524);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(837, 157);
            this.txtLog.TabIndex = 0;

            // btnClearLog
            this.btnClearLog.Location = new System.Drawing.Point(600, 485);
            this.btnClearLog.Name = "btnClearLog";
            this.btnClearLog.Size = new System.Drawing.Size(120, 30);
            this.btnClearLog.TabIndex = 1;
            this.btnClearLog.Text = "נקה לוג";
            this.btnClearLog.UseVisualStyleBackColor = true;
            this.btnClearLog.Click += new System.EventHandler(this.btnClearLog_Click);

            // btnCompare
            this.btnCompare.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.btnCompare.Location = new System.Drawing.Point(729, 485);
            this.btnCompare.Name = "btnCompare";
            this.btnCompare.Size = new System.Drawing.Size(120, 30);
            this.btnCompare.TabIndex = 2;
            this.btnCompare.Text = "השווה תמונות";
            this.btnCompare.UseVisualStyleBackColor = true;
            this.btnCompare.Click += new System.EventHandler(this.btnCompare_Click);

            // ========================================
            // MainForm
            // ========================================
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(857, 693);
            this.Controls.Add(this.txtLog);
            this.Controls.Add(this.btnClearLog);
            this.Controls.Add(this.btnCompare);
            this.Controls.Add(this.tabControl);
            this.Name = "MainForm";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.RightToLeftLayout = true;
            this.Text = "MDSM-22 Monitor - Dual Device (v1.5)";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.tabControl.ResumeLayout(false);
            this.tabMdsm22.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picMdsm22)).EndInit();
            this.grpMdsm22Status.ResumeLayout(false);
            this.grpMdsm22Dsm.ResumeLayout(false);
            this.tabEda.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picEda)).EndInit();
            this.grpEdaInfo.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
