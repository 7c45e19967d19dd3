/*
 * Describes a report as an object that can be written both as a data contract and as XML. The
 * service lists reports through GetTypedObjects<Report>. The constructor fills the base fields so
 * every new instance is marked as a REPORT element. The Id declared here is a separate property
 * from the base.Id set in the constructor.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace DrabeNo.Models
{
    [DataContract]
    public class Report : BaseObject
    {
        public Report()
        {
            base.Id = 1;
            base.TypeOfElement = (short)DrabeNo.Enums.ObjectType.REPORT;
            base.ElementName = "REPORT";
        }

        [Key]
        [XmlAttribute("Id")]
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        [XmlAttribute("Name")]
        public String Name { get; set; }

        [DataMember]
        public long ObjectGroup { get; set; }
        [DataMember]
        [XmlAttribute("Description")]
        public String Description { get; set; }
        [DataMember]
        public long Path { get; set; }
        [DataMember]
        public long Script { get; set; }
        [DataMember]
        public String SeverText { get; set; }

    }
}
