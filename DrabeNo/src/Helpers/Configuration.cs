/*
 * Reads the TALVAVAN host, port and timeout, plus a default workspace and location, from
 * appSettings whenever an instance is constructed. As a data contract it can also be sent to the
 * portal, whose copy reads three of these members.
 */
using System;
using System.Configuration;
using System.Runtime.Serialization;

namespace DrabeNo.Helpers
{
    /// <summary>
    /// Where TALVAVAN is and how long to wait for it (Timeout in ms), read from the appSettings of
    /// App.config.
    /// </summary>
    [DataContract]
    public class Configuration
    {
        [DataMember]
        public string TalvavanAddress { get; set; }

        [DataMember]
        public int TalvavanPort { get; set; }

        [DataMember]
        public int Timeout { get; set; }

        [DataMember]
        public string TalvavanExternalAddress { get; set; }

        [DataMember]
        public string DefaultWorkspace { get; set; }

        [DataMember]
        public string DefaultTalvavanLocation { get; set; }

        public Configuration()
        {
            TalvavanAddress = ConfigurationManager.AppSettings["TalvavanAddress"];
            // A missing key gives 0, because Convert.ToInt32 maps a null string to 0. Text that is
            // not a whole number throws FormatException, so this constructor fails, and with it
            // each TalvavanSocket that builds one.
            TalvavanPort = Convert.ToInt32(ConfigurationManager.AppSettings["TalvavanPort"]);
            Timeout = Convert.ToInt32(ConfigurationManager.AppSettings["Timeout"]);
            TalvavanExternalAddress = ConfigurationManager.AppSettings["TalvavanExternalAddress"];
            DefaultWorkspace = ConfigurationManager.AppSettings["DefaultWorkspace"];
            DefaultTalvavanLocation = ConfigurationManager.AppSettings["DefaultTalvavanLocation"];
        }
    }
}
