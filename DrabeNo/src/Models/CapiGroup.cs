/*
 * Group subtype that adds a single serialized string, Task, which is stored and returned without
 * any checks.
 */
using System.Runtime.Serialization;

namespace DrabeNo.Models
{
    [DataContract]
    public class CapiGroup : Group
    {
        private string task;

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

    }

}
