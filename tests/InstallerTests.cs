using System;
using System.IO;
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
            Assert.Null(service.GetApplicationFileVersion("Nothing"));
        }

        /// <summary>
        /// Follows a download with GetFileProgress until it ends; answers its last figures.
        /// </summary>
        private int[] Download(string file, string destination)
        {
            long id = service.GetApplicationFile(file, destination, "supervisor", "secret");
            int returncode = 0, progress = 0, received = 0, total = 0;
            bool answered = false;
            for (int i = 0; i < 200 && !answered; i++)
            {
                Thread.Sleep(100);
                Assert.Equal(0, service.GetFileProgress(id, ref returncode, ref progress, ref received, ref total));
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
                string destination = Path.GetTempFileName();
                File.Delete(destination);
                byte[] expected = File.ReadAllBytes(Path.Combine(installers, app[1]));
                Assert.Equal(new[] { 0, 100, expected.Length, expected.Length }, Download(app[0], destination));
                Thread.Sleep(200);
                Assert.Equal(expected, File.ReadAllBytes(destination));
                File.Delete(destination);
            }
        }

        [Fact]
        public void AnUnknownInstallerOrRequestIsAnError()
        {
            string destination = Path.GetTempFileName();
            File.Delete(destination);
            Assert.Equal(-19, Download("NoSuchSetup", destination)[0]);
            Assert.False(File.Exists(destination));
            int returncode = 0, progress = 0, received = 0, total = 0;
            Assert.Equal(-5, service.GetFileProgress(-7, ref returncode, ref progress, ref received, ref total));
        }
    }
}
