using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DrabeNo.Enums;

namespace DrabeNo.Models
{
    /// <summary>
    /// One parameter of a report, as TALVAVAN lists it in &lt;ReportParam .../&gt;.
    /// </summary>
    [DataContract]
    public class ReportParam
    {
        [DataMember]
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [DataMember]
        [XmlAttribute("Value")]
        public string Value { get; set; }

        [DataMember]
        [XmlAttribute("DataType")]
        public ReportDataType DataType { get; set; }

        /// <summary>
        /// Not in TALVAVAN's list: left null, the portal fills it with the objects of the type.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public List<BaseObject> DefaultValues { get; set; }

        /// <summary>
        /// Name="Value" followed by \f for each parameter.
        /// </summary>
        public static string ReportParamsToPL(ReportParam[] prms)
        {
            string pl = "";
            foreach (ReportParam prm in prms)
                pl += prm.Name + "=\"" + prm.Value + "\"\f";
            return pl;
        }
    }
}
