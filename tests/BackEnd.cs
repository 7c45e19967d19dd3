/*
 * Starts a TALVAVAN server on port 18700 and then the back end's own service host in a static
 * constructor, so both come up once, before any static member is first used. The server reads its
 * users, reports and installers from the test output folder. Client opens WCF channels with the
 * back end's binding. StartProcess runs an extra back end under mono from a temp copy with a
 * rewritten config. Login turns a user and password into a token. Test classes in the "back end"
 * collection share these statics.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using DrabeNo.Interfaces;
using TalvavanServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The TALVAVAN stand-in and the back end's own host, started once for all tests.
    /// </summary>
    public class BackEnd
    {
        public static readonly Server Talvavan;
        public static readonly ServiceHost Host;
        /// <summary>
        /// StartProcess looks for this exact text in the test config and replaces it; if the text
        /// is not there, the child keeps this address.
        /// </summary>
        public static readonly string Address = "http://127.0.0.1:18731/DrabeNo/";

        static BackEnd()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // 18700 is the same quoted port that StartProcess replaces in the child's config.
            Talvavan = Server.Start(18700, Path.Combine(dir, "users.txt"), Path.Combine(dir, "reports.xml"), Path.Combine(dir, "installers"));
            Host = DrabeNo.Program.Start();
        }

        public static T Client<T>(string address = null)
        {
            // With no address, the channel goes to the shared host's first base address.
            return new ChannelFactory<T>(DrabeNo.Program.Binding(), new EndpointAddress(address ?? Host.BaseAddresses[0].ToString())).CreateChannel();
        }

        /// <summary>
        /// A second back end started as its own process, as the README starts it, at address, with
        /// TALVAVAN at talvavanPort.
        /// </summary>
        public static Process StartProcess(string address, int talvavanPort = 18700)
        {
            // Each call gets a fresh folder named by a GUID, so several child processes never
            // share files.
            string bin = AppDomain.CurrentDomain.BaseDirectory, dir = Path.Combine(Path.GetTempPath(), "drabeno-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            foreach (string file in new[] { "DrabeNo.exe", "Newtonsoft.Json.dll", "Crc32.NET.dll", "libAsyncSocketEx.so" })
                File.Copy(Path.Combine(bin, file), Path.Combine(dir, file));
            // The test run's own config is the template; the address, the quoted port and the
            // quoted Resources path are swapped for the child's values.
            string config = File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace(Address, address);
            config = config.Replace("\"18700\"", "\"" + talvavanPort + "\"").Replace("\"Resources\"", "\"" + Path.Combine(bin, "Resources") + "\"");
            File.WriteAllText(Path.Combine(dir, "DrabeNo.exe.config"), config);
            Process process = Process.Start(new ProcessStartInfo("mono", Path.Combine(dir, "DrabeNo.exe")) { UseShellExecute = false, RedirectStandardOutput = true });
            // Returns only after the child writes its first output line or closes its output.
            process.StandardOutput.ReadLine();
            return process;
        }

        public static string Login(string user = "supervisor", string password = "secret")
        {
            string token = "";
            // The return code is ignored, so a failed login returns the empty string.
            Client<ITalvavanService>().UserLogIn(user, password, ref token);
            return token;
        }
    }

    /// <summary>
    /// Classes with this collection name run one after another, which keeps them from racing on the
    /// shared statics.
    /// </summary>
    [CollectionDefinition("back end")]
    public class BackEndCollection
    {
    }
}
