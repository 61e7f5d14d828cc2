/*
 * Tests the tray app's PipeClient against the real monitor service program over the named pipe,
 * and against either no server or a bare NamedPipeServerStream. MonitorStandIn is an xUnit class
 * fixture. One monitor process, fed a two-device XML file, serves every test of PipeClientTests
 * and is killed after the last of them, so device state changed by one test is seen by the next.
 * Each test gets a new PipeClient whose StartPipeConnetion loop runs on its own thread. Its events
 * fill lists that the tests poll.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using HiProMonitor.HiProTrayApp;
using HiProMonitor.SharedUtilities;
using Xunit;

namespace HiPro.Tests
{
    /// <summary>
    /// The monitor stand-in in its own process, serving HiProMonitorPipe while one test class runs.
    /// </summary>
    public class MonitorStandIn : IDisposable
    {
        /// <summary>
        /// Device list handed to the monitor, with A enabled and B disabled; the tests expect these
        /// values back in this order.
        /// </summary>
        private const string Devices = @"<ArrayOfDeviceStatus>
  <DeviceStatus><Manufacturer>Oto</Manufacturer><DevicePath>USB\A</DevicePath><DeviceEnabled>true</DeviceEnabled><DeviceVersion>version2</DeviceVersion></DeviceStatus>
  <DeviceStatus><Manufacturer>Madsen</Manufacturer><DevicePath>USB\B</DevicePath><DeviceEnabled>false</DeviceEnabled><DeviceVersion>version1</DeviceVersion></DeviceStatus>
</ArrayOfDeviceStatus>";

        private Process monitor;

        public MonitorStandIn()
        {
            // The temp file path is the monitor's command-line argument. The program path comes
            // from the service assembly's CodeBase URI turned into a local path, and
            // UseShellExecute false starts that executable directly.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, Devices);
            monitor = Process.Start(new ProcessStartInfo(new Uri(typeof(HiProMonitorService.Program).Assembly.CodeBase).LocalPath, file) { UseShellExecute = false });
        }

        public void Dispose()
        {
            // WaitForExit after Kill means the monitor has exited, and holds the pipe no longer,
            // by the time Dispose returns.
            monitor.Kill();
            monitor.WaitForExit();
        }
    }

    /// <summary>
    /// PipeClient as HiProTrayApp uses it, against the monitor stand-in over the real pipe.
    /// </summary>
    public class PipeClientTests : IDisposable, IClassFixture<MonitorStandIn>
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test has its own client, reader thread and
        /// lists while sharing the one monitor.
        /// </summary>
        private PipeClient pipeClient = new PipeClient();
        private Thread reader;
        private List<List<DeviceStatus>> configurations = new List<List<DeviceStatus>>();
        private List<PipeErrorCodes> errors = new List<PipeErrorCodes>();

        public PipeClientTests()
        {
            // Both handlers run on the reader thread, so the lists are locked against the test
            // thread that reads them.
            pipeClient.DeviceConfigChanged += (sender, e) => { lock (configurations) configurations.Add(e.Value); };
            pipeClient.ErrorOccured += error => { lock (errors) errors.Add(error); };
            reader = new Thread(pipeClient.StartPipeConnetion);
            reader.Start();
            // Every test starts only after the first configuration has arrived, so Latest has an
            // entry to index.
            WaitFor(() => configurations.Count > 0);
        }

        public void Dispose()
        {
            // The reader may already have ended, as after Stop_EndsTheReader.
            if (reader.IsAlive)
                pipeClient.Stop();
        }

        private List<DeviceStatus> Latest
        {
            get { lock (configurations) return configurations[configurations.Count - 1]; }
        }

        /// <summary>
        /// Polls every 20 ms for up to 20 s, then asserts once more, so a timeout fails the test
        /// instead of hanging it.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 20000)
                Thread.Sleep(20);
            Assert.True(done());
        }

        [Fact]
        public void Configuration_ReachesDeviceConfigChangedAsAList()
        {
            Assert.Equal(new[] { "Oto", "Madsen" }, Latest.ConvertAll(d => d.Manufacturer));
            Assert.Equal(new[] { @"USB\A", @"USB\B" }, Latest.ConvertAll(d => d.DevicePath));
            Assert.Equal(DeviceVersions.version2, Latest[0].DeviceVersion);
        }

        [Fact]
        public void ChangeDeviceState_EnablesOneBoxAndTheNewConfigurationComesBack()
        {
            pipeClient.ChangeDeviceState(true, @"USB\B");
            pipeClient.ChangeDeviceState(false, @"USB\A");
            WaitFor(() => configurations.Count >= 3);
            Assert.Equal(new[] { false, true }, Latest.ConvertAll(d => d.DeviceEnabled));

            pipeClient.ChangeDeviceState(true, @"USB\A");
            pipeClient.ChangeDeviceState(false, @"USB\B");
            WaitFor(() => configurations.Count >= 5);
            Assert.Equal(new[] { true, false }, Latest.ConvertAll(d => d.DeviceEnabled));
        }

        [Fact]
        public void ErrorReply_ReachesErrorOccuredWithItsCode()
        {
            pipeClient.ChangeDeviceState(true, @"USB\NotThere");
            WaitFor(() => errors.Count > 0);
            Assert.Equal(PipeErrorCodes.NO_DEVICE_PRESENT, Assert.Single(errors));
        }

        [Fact]
        public void SecondClient_GetsOnlyOneClientAndStops_WhileTheFirstIsServed()
        {
            // A second client while the first holds the pipe must return from StartPipeConnetion
            // within 20 s, after reporting ONLY_ONE_CLIENT exactly once.
            PipeClient second = new PipeClient();
            List<PipeErrorCodes> secondErrors = new List<PipeErrorCodes>();
            second.ErrorOccured += error => { lock (secondErrors) secondErrors.Add(error); };
            Thread secondReader = new Thread(second.StartPipeConnetion);
            secondReader.Start();
            Assert.True(secondReader.Join(20000));
            Assert.Equal(PipeErrorCodes.ONLY_ONE_CLIENT, Assert.Single(secondErrors));

            // The first client must still be served: GetDevice brings a second configuration and
            // no error.
            pipeClient.GetDevice();
            WaitFor(() => configurations.Count >= 2);
            Assert.Empty(errors);
        }

        [Fact]
        public void Stop_EndsTheReader()
        {
            // Stop alone must end the reader's loop within 5 s without raising ErrorOccured.
            pipeClient.Stop();
            Assert.True(reader.Join(5000));
            Assert.Empty(errors);
        }
    }

    /// <summary>
    /// PipeClient with no monitor on the pipe, and with a server that closes the pipe at once.
    /// </summary>
    public class PipeClientWithoutMonitorTests
    {
        /// <summary>
        /// No fixture here, and test parallelization is off for the assembly, so the monitor from
        /// PipeClientTests is not serving the pipe while these tests run.
        /// </summary>
        private PipeClient pipeClient = new PipeClient();
        private Thread reader;
        private List<PipeErrorCodes> errors = new List<PipeErrorCodes>();
        private Exception escaped;

        public PipeClientWithoutMonitorTests()
        {
            pipeClient.ErrorOccured += error => { lock (errors) errors.Add(error); };
            // The loop runs inside a try so an exception on the reader thread is kept in escaped
            // and asserted null, instead of ending the test process unhandled.
            reader = new Thread(() =>
            {
                try { pipeClient.StartPipeConnetion(); }
                catch (Exception ex) { escaped = ex; }
            });
        }

        [Fact]
        public void Stop_WhileTheAttemptsWaitForTheServer_EndsThem()
        {
            reader.Start();
            // The 300 ms pause lets the client begin waiting for a server before Stop is called.
            Thread.Sleep(300);
            pipeClient.Stop();
            Assert.True(reader.Join(5000));
            Assert.Null(escaped);
            Assert.Empty(errors);
        }

        [Fact]
        public void ServerClosingThePipeAtOnce_IsReportedAsStoppedAndStopReturns()
        {
            // The server exists before the reader starts, so the client finds the pipe. Leaving
            // the using block right after WaitForConnection closes the pipe under the connected
            // client.
            using (NamedPipeServerStream server = new NamedPipeServerStream("HiProMonitorPipe"))
            {
                reader.Start();
                server.WaitForConnection();
            }
            Assert.True(reader.Join(5000));
            Assert.Null(escaped);
            // PIPE_SERVER_STOPPED must be reported exactly once, and Stop must still return on a
            // client that has already ended.
            Assert.Equal(PipeErrorCodes.PIPE_SERVER_STOPPED, Assert.Single(errors));
            pipeClient.Stop();
        }
    }
}
