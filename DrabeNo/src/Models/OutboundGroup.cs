/*
 * Group subtype that adds three serialized settings: Task and Cli as strings and KeyInGroup as a
 * flag. Each property only reads or writes its backing field, with no validation or normalisation.
 */
using System.Runtime.Serialization;

namespace DrabeNo.Models
{
    [DataContract]
    public class OutboundGroup : Group
    {
        private string task;
        private string cli;
        private bool keyingroup;

        [DataMember]
        public string Task
        {
            get
            {
                return this.task;
            }
            set
            {
                this.task = value;
            }
        }

        /// <summary>
        /// Any string is stored as given, including null or empty.
        /// </summary>
        [DataMember]
        public string Cli
        {
            get
            {
                return this.cli;
            }
            set
            {
                this.cli = value;
            }
        }

        /// <summary>
        /// Defaults to false until it is set or deserialized.
        /// </summary>
        [DataMember]
        public bool KeyInGroup
        {
            get
            {
                return this.keyingroup;
            }
            set
            {
                this.keyingroup = value;
            }
        }

    }
}
