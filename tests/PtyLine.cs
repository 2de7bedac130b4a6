/*
 * Joins the connection under test to the test through a socat pseudo-terminal pair: the
 * constructor starts socat and opens the device end, Connect opens the app end, and tests write
 * and read raw bytes on Device. Collect and Next turn connection events into timed takes from
 * thread-safe queues, and Dispose tears down in reverse order.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Xunit;

namespace MDSM22_Monitor.Tests
{
    /// <summary>
    /// A serial line made of a socat pty pair: the code under test opens AppPath, and the test
    /// plays the device through Device on the other end.
    /// </summary>
    sealed class PtyLine : IDisposable
    {
        /// <summary>
        /// Longest wait for an event, a read or the links; Quiet is how long a no-event check
        /// waits.
        /// </summary>
        public const int Wait = 5000;
        public const int Quiet = 500;

        /// <summary>
        /// A unique temp folder per instance keeps the links of parallel tests apart.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));
        private readonly Process socat;
        private DeviceConnection connection;

        public string AppPath => Path.Combine(dir, "app");
        public SerialPort Device { get; }
        public BlockingCollection<string> Logs { get; } = new BlockingCollection<string>();

        public PtyLine()
        {
            Directory.CreateDirectory(dir);
            socat = Process.Start("socat", $"pty,raw,echo=0,link={dir}/app pty,raw,echo=0,link={dir}/dev");
            var watch = Stopwatch.StartNew();
            // Polls every 20 ms until socat has made both links, up to Wait.
            while (!(File.Exists(AppPath) && File.Exists(Path.Combine(dir, "dev"))))
            {
                if (watch.ElapsedMilliseconds > Wait)
                {
                    throw new TimeoutException("socat made no pty pair");
                }
                Thread.Sleep(20);
            }
            // ReadTimeout makes Read throw a TimeoutException instead of hanging when the app
            // sends too little.
            Device = new SerialPort(Path.Combine(dir, "dev"), 115200) { ReadTimeout = Wait };
            Device.Open();
        }

        /// <summary>
        /// Builds the connection as MainForm.InitializeDevices does and opens it on this line.
        /// </summary>
        public DeviceConnection Connect(ProtocolType protocol, bool passiveMode = true)
        {
            var device = new DeviceConnection(protocol == ProtocolType.MDSM22 ? "MDSM-22" : "EDA", passiveMode, protocol);
            device.OnLog += Logs.Add;
            Assert.True(device.Connect(AppPath, 115200));
            return connection = device;
        }

        public void Send(byte[] frame)
        {
            Device.Write(frame, 0, frame.Length);
        }

        public byte[] Read(int count)
        {
            var bytes = new byte[count];
            for (int got = 0; got < count;)
            {
                // Read may return fewer bytes than asked, so this loops until count is filled.
                got += Device.Read(bytes, got, count - got);
            }
            return bytes;
        }

        public static BlockingCollection<T> Collect<T>(Action<Action<T>> subscribe)
        {
            var items = new BlockingCollection<T>();
            // Each raised value is queued for Next or TryTake to pick up.
            subscribe(items.Add);
            return items;
        }

        public static T Next<T>(BlockingCollection<T> items)
        {
            Assert.True(items.TryTake(out T item, Wait), "no event in time");
            return item;
        }

        public void Dispose()
        {
            // Closes the app end first, then the device end, before killing socat and deleting its
            // links.
            connection?.Disconnect();
            Device.Close();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(dir, true);
        }
    }
}
