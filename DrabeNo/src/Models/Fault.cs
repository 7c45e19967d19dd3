using System.Runtime.Serialization;

namespace DrabeNo.Models
{
    /// <summary>
    /// The detail of a FaultException: a code and the text of what went wrong.
    /// </summary>
    [DataContract]
    public class Fault
    {
        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Message { get; set; }

        public Fault(string code, string message)
        {
            Code = code;
            Message = message;
        }
    }
}
