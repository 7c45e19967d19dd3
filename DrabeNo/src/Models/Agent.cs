/*
 * Agent model, serialized by WCF as a data contract and also mapped by XmlSerializer, where most
 * scalar members become XML attributes and the three lists use named item elements. AgentSettings
 * holds one bool per related part of an Agent, named after its members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DrabeNo.Enums;

namespace DrabeNo.Models 
{
    [DataContract]
    public class Agent : BaseObject
    {
        private string _username;

        [XmlAttribute("UserName")]
        [DataMember]
        public string UserName
        {
            // Composes the name only while the stored value is null or empty, then keeps it, so
            // later FirstName or LastName changes do not alter a non-empty UserName. "Ann" and
            // "Lee" give "Ann Lee", and "Ann" with "" gives "Ann"; with FirstName null and
            // LastName "Lee", null differs from "" and the result is " Lee". Both empty gives "",
            // so it is composed again on the next read.
            get
            {
                if (string.IsNullOrEmpty(_username)) {
                    _username = this.FirstName + (this.FirstName != "" && this.LastName != "" ? " " : "") + this.LastName;
                }
                return _username;
            }
            set
            {
                this._username = value;
            }
        }
                
        [DataMember]
        [XmlAttribute("FirstName")]
        public string FirstName { get; set; }
        
        [DataMember]
        [XmlAttribute("LastName")]
        public string LastName { get; set; }
        
        [DataMember]
        [XmlAttribute("Address1")]
        public string Address1 { get; set; }
        
        [DataMember]
        [XmlAttribute("Address2")]
        public string Address2 { get; set; }
        
        [DataMember]
        [XmlAttribute("Email")]
        public string Email { get; set; }        
        
        [DataMember]
        [XmlAttribute("Token")]
        public string Token { get; set; }        
        
        [DataMember]
        [XmlAttribute("MaxNrOfContacts")]
        public int MaxNrOfContacts { get; set; }
        
        [DataMember]
        [XmlAttribute("EncrPwd")]
        public string EncryptedPassword { get; set; }

        [DataMember]
        [XmlAttribute("NTAccount")]
        public string NTAccount { get; set; }

        [DataMember]
        [XmlAttribute("CoverageRouteId")]
        public long CoverageRouteId { get; set; }

        [DataMember]
        [XmlAttribute("RestrictionId")]
        public long RestrictionId { get; set; }

        /// <summary>
        /// RouteChanged and RestrictionChanged have no DataMember, so WCF leaves them out of
        /// messages while XmlSerializer still writes them as attributes.
        /// </summary>
        [XmlAttribute("RouteChanged")]
        public bool RouteChanged { get; set; }

        [XmlAttribute("RestrictionChanged")]
        public bool RestrictionChanged { get; set; }

        /// <summary>
        /// The XML attribute is named Record, not RecordAllCalls.
        /// </summary>
        [DataMember]
        [XmlAttribute("Record")]
        public bool RecordAllCalls { get; set; }

        [DataMember]
        [XmlAttribute("IsSoftPhoneTrace")]
        public bool IsSoftPhoneTrace { get; set; }

        [DataMember]
        [XmlArrayItem("Pause")]
        public List<AgentPause> Pauses { get; set; }

        [DataMember]
        [XmlArrayItem("Alarm")]
        public List<AgentAlarm> Alarms { get; set; }

        [DataMember]
        [XmlArrayItem("Skill")]
        public List<AgentSkill> Skills { get; set; }

        /// <summary>
        /// AgentState, SupervisorState and Memberships have no Xml attribute, so XmlSerializer
        /// writes them as child elements.
        /// </summary>
        [DataMember]
        public AgentState AgentState { get; set; }

        [DataMember]
        public SupervisorState SupervisorState { get; set; }

        [DataMember]
        public Membership Memberships { get; set; }
    }

    public class AgentSettings : BaseSettings
    {
        public bool SupervisorState { get; set; }
        public bool AgentState { get; set; }
        public bool Skills { get; set; }
        public bool Pauses { get; set; }
        public bool Alarms { get; set; }
        public bool Memberships { get; set; }
    }
}
