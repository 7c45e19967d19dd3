/*
 * Holds the id, name, deletion flag and description shared by the model types, serialized both as
 * XML attributes and as data-contract members. TypeOfElement and ElementName are left out of XML.
 * The static getRequest builds an XML request string from a type name, an id list, property names
 * and a settings object.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Reflection;
using Newtonsoft.Json;

namespace DrabeNo.Models {
    [DataContract]
    public class BaseObject {
        protected long id;
		protected string name;
        private bool deleted;
        private string desc;

        [XmlAttribute("Id")]
        [DataMember]
        public long Id {
            get { return id; }
            set { id = value; }
        }

        [DataMember]
        [XmlAttribute("Name")]
        public string Name {
            get { return name; }
            set { name = value; }
        }

        [XmlAttribute("Del")]
        [DataMember]
        public bool Del {
            get { return deleted; }
            set { deleted = value; }
        }

        [XmlAttribute("Desc")]
        [DataMember]
        public string Desc {
            get { return desc; }
            set { desc = value; }
        }

        [XmlIgnore]
        public short TypeOfElement { get; set; }

        [XmlIgnore]
        public string ElementName { get; set; }

        public static string getRequest(String otype, int[] ids, string[] properties, BaseSettings settings)
        {
            string strID = "";
            // A null ids array requests everything with "*", while an empty array leaves strID
            // empty, so no ids attribute is written.
            if (ids != null)
            {
                foreach (int i in ids)
                    strID += (strID == "" ? "" : ",") + i.ToString();
            }
            else strID = "*";

            if (strID != "") strID = " ids=\"" + strID + "\"";

            string strProps = "";
            if (properties != null)
            {
                foreach (string s in properties)
                    strProps += (strProps == "" ? "" : " ") + s + "=\"\"";
            }

            string strSettings = "";
            if (settings != null)
            {
                // Reads the public properties of the runtime type, so subclass settings count, and
                // each true bool property becomes a self-closing tag named after it.
                foreach (PropertyInfo oInfo in settings.GetType().GetProperties())
                {
                    if (oInfo.PropertyType == typeof(Boolean) &&
                       (bool)oInfo.GetValue(settings, null))
                        strSettings += "<" + oInfo.Name + " />";
                }
            }

            // The inner element is written only when there are properties or settings to carry.
            if (strProps != "" || strSettings != "")
                strProps = String.Format("<{0} {1}>{2}</{0}>", otype, strProps, strSettings);

            // For example, "List" with ids {3,5}, properties {"Name"} and no settings gives <Lists
            // ids="3,5"><List Name=""></List></Lists>, and "EmailBox" is pluralized as EmailBoxes.
            return String.Format("<{0}{3}s{1}>{2}</{0}{3}s>", otype, strID, strProps,otype == "EmailBox" ? "e" : "");
        }
    }
}
