/*
 * Exercises the back end's installer downloads over WCF. It covers file versions by application
 * name and whole downloads followed to their end. It also covers error codes for unknown names,
 * unknown request ids and destinations outside the Resources folder, and a TALVAVAN that drops
 * every connection. The Download helper starts a transfer and polls every 100 ms for up to 200
 * rounds. It returns the return code, percent, bytes received and total, so each test can compare
 * all four at once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DrabeNo.Interfaces;
using Xunit;

namespace Tests
{
    [Collection("back end")]
    public class InstallerTests
    {
        private readonly ITalvavanService service = BackEnd.Client<ITalvavanService>();

        [Fact]
        public void InstallersAnswerTheirFileVersions()
        {
            Assert.Equal("4.6.0.12", service.GetApplicationFileVersion("SupervisorSetup"));
            Assert.Equal("3.2.0.1", service.GetApplicationFileVersion("CatiClickAndGo"));
            // An unknown name yields null rather than an error code.
            Assert.Null(service.GetApplicationFileVersion("Nothing"));
        }

        /// <summary>
        /// A new file name in the DownloadFolder of the test settings.
        /// </summary>
        private static string Destination()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
            // The folder is created if absent, and a GUID name keeps each download from
            // overwriting another.
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, Guid.NewGuid() + ".exe");
        }

        /// <summary>
        /// Follows a download with GetFileProgress until it ends; answers its last figures.
        /// </summary>
        private int[] Download(string file, string destination, ITalvavanService on = null)
        {
            on = on ?? service;
            long id = on.GetApplicationFile(file, destination, "supervisor", "secret");
            int returncode = 0, progress = 0, received = 0, total = 0;
            bool answered = false;
            // The loop stops at the first non-zero return code, or when progress is 100 and the
            // file on disk has reached the reported total. After 200 rounds of 100 ms, about 20
            // seconds, it returns whatever figures came last.
            for (int i = 0; i < 200 && !answered; i++)
            {
                Thread.Sleep(100);
                // The poll call itself must answer 0 every time; a failed transfer shows only in
                // returncode.
                Assert.Equal(0, on.GetFileProgress(id, ref returncode, ref progress, ref received, ref total));
                answered = returncode != 0 || (progress == 100 && File.Exists(destination) && new FileInfo(destination).Length == total);
            }
            return new[] { returncode, progress, received, total };
        }

        [Fact]
        public void InstallersDownloadWholeWithTheirProgress()
        {
            string installers = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installers");
            foreach (string[] app in new[] { new[] { "ReportingServiceSetup", "ReportingService.exe" }, new[] { "SupervisorClickAndGo", "Supervisor-ClickAndGo.exe" } })
            {
                string destination = Destination();
                byte[] expected = File.ReadAllBytes(Path.Combine(installers, app[1]));
                Assert.Equal(new[] { 0, 100, expected.Length, expected.Length }, Download(app[0], destination));
                // A short pause comes before the file is read back and compared byte for byte.
                Thread.Sleep(200);
                Assert.Equal(expected, File.ReadAllBytes(destination));
                File.Delete(destination);
            }
        }

        [Fact]
        public void AnUnknownInstallerOrRequestIsAnError()
        {
            string destination = Destination();
            // An unknown installer name ends in -19, and no file is created.
            Assert.Equal(-19, Download("NoSuchSetup", destination)[0]);
            Assert.False(File.Exists(destination));
            // GetTempFileName creates the file, so it is deleted to leave an unused path outside
            // Resources; that destination is refused with -22.
            string outside = Path.GetTempFileName();
            File.Delete(outside);
            Assert.Equal(-22, Download("SupervisorSetup", outside)[0]);
            Assert.False(File.Exists(outside));
            int returncode = 0, progress = 0, received = 0, total = 0;
            // An id no download ever returned makes the call itself answer -5.
            Assert.Equal(-5, service.GetFileProgress(-7, ref returncode, ref progress, ref received, ref total));
        }

        [Fact]
        public void ADownloadWhileTalvavanDropsEndsInAnErrorAndTheBackEndGoesOn()
        {
            // The listener accepts and at once closes every connection on 18710. Stop later makes
            // AcceptTcpClient throw, and the empty catch turns that into the thread's exit.
            TcpListener talvavan = new TcpListener(IPAddress.Loopback, 18710);
            talvavan.Start();
            Thread drops = new Thread(() => { try { while (true) talvavan.AcceptTcpClient().Close(); } catch (Exception) { } });
            drops.Start();
            string address = "http://127.0.0.1:18733/DrabeNo/";
            Process process = BackEnd.StartProcess(address, 18710);
            try
            {
                // The download on the separate process ends in -5, and that process must still be
                // running afterwards.
                Assert.Equal(-5, Download("SupervisorSetup", Destination(), BackEnd.Client<ITalvavanService>(address))[0]);
                Assert.False(process.HasExited);
            }
            finally
            {
                // The process is killed and the listener stopped before Join, so the accept thread
                // can finish.
                process.Kill();
                talvavan.Stop();
                drops.Join();
            }
        }
    }
}
