/*
 * These are client copies of the back end's data contracts. Each one names the server's contract
 * and its namespace, which is derived from the CLR namespace, so DataContractSerializer matches
 * the two on the wire. Only the members declared here are read or written: extra members the
 * server sends are skipped on reading, and the server leaves the members this side does not send
 * at their defaults.
 */
namespace TalvavanPortal.TalvavanServiceReference {
    using System.Runtime.Serialization;

    /// <summary>
    /// The back end's data contracts, with the members the portal reads or sends.
    /// </summary>
    [DataContract(Name = "BaseObject", Namespace = "http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
    [KnownType(typeof(Agent))]
    public class BaseObject {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// Agent is listed as a known type of BaseObject, so an Agent can arrive wherever a BaseObject
    /// is declared, as in ReportParam.DefaultValues.
    /// </summary>
    [DataContract(Name = "Agent", Namespace = "http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
    public class Agent : BaseObject {
        [DataMember]
        public string UserName { get; set; }
    }

    [DataContract(Name = "Report", Namespace = "http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
    public class Report : BaseObject {
        [DataMember(Name = "Description")]
        public string Description { get; set; }

        [DataMember(Name = "Id")]
        public long ReportId { get; set; }

        [DataMember(Name = "Name")]
        public string ReportName { get; set; }
    }

    /// <summary>
    /// With no Order given, both sides serialize members alphabetically, so this declaration order
    /// need not match the server's.
    /// </summary>
    [DataContract(Name = "ReportParam", Namespace = "http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
    public class ReportParam {
        [DataMember]
        public ReportDataType DataType { get; set; }

        /// <summary>
        /// The server's List&lt;BaseObject&gt; and this array share one collection contract on the
        /// wire.
        /// </summary>
        [DataMember]
        public BaseObject[] DefaultValues { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }
    }

    /// <summary>
    /// The server's Code member is dropped when the fault is read here.
    /// </summary>
    [DataContract(Name = "Fault", Namespace = "http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
    public class Fault {
        [DataMember]
        public string Message { get; set; }
    }

    [DataContract(Name = "TalvavanRequest", Namespace = "http://schemas.datacontract.org/2004/07/DrabeNo.Helpers")]
    public class TalvavanRequest {
        [DataMember]
        public string[] answer { get; set; }

        [DataMember]
        public string[] args { get; set; }

        [DataMember]
        public int returncode { get; set; }

        /// <summary>
        /// This member has no DataMember attribute, so it never travels in either direction.
        /// </summary>
        public string returnmessage { get; set; }
    }

    [DataContract(Name = "Configuration", Namespace = "http://schemas.datacontract.org/2004/07/DrabeNo.Helpers")]
    public class Configuration {
        [DataMember]
        public string DefaultTalvavanLocation { get; set; }

        [DataMember]
        public string DefaultWorkspace { get; set; }

        [DataMember]
        public string TalvavanExternalAddress { get; set; }
    }

    [DataContract(Name = "TalvavanProperty", Namespace = "http://schemas.datacontract.org/2004/07/DrabeNo.Helpers")]
    public class TalvavanProperty {
        [DataMember]
        public string Field { get; set; }

        [DataMember]
        public string Val { get; set; }
    }
}
