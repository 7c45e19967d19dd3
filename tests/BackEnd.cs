using System;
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
        public static readonly string Address = "http://127.0.0.1:18731/DrabeNo/";

        static BackEnd()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            Talvavan = Server.Start(18700, Path.Combine(dir, "users.txt"), Path.Combine(dir, "reports.xml"), Path.Combine(dir, "installers"));
            Host = DrabeNo.Program.Start();
        }

        public static T Client<T>()
        {
            return new ChannelFactory<T>(DrabeNo.Program.Binding(), new EndpointAddress(Host.BaseAddresses[0])).CreateChannel();
        }

        public static string Login(string user = "supervisor", string password = "secret")
        {
            string token = "";
            Client<ITalvavanService>().UserLogIn(user, password, ref token);
            return token;
        }
    }

    [CollectionDefinition("back end")]
    public class BackEndCollection
    {
    }
}
