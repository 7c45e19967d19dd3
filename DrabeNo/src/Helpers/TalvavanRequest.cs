using System.Runtime.Serialization;

namespace DrabeNo.Helpers
{
    /// <summary>
    /// One query to TALVAVAN: the arguments it was sent with and, once Answered, the answer's
    /// fields (the request id first) and, for a data answer, its bytes.
    /// </summary>
    [DataContract]
    public class TalvavanRequest
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Command { get; set; }

        [DataMember(Name = "args")]
        public string[] args { get; set; }

        [DataMember(Name = "answer")]
        public string[] Answer { get; set; }

        [DataMember(Name = "returncode")]
        public int ReturnCode { get; set; }

        [DataMember]
        public int Progress { get; set; }

        [DataMember]
        public bool Answered { get; set; }

        public long Parent { get; set; }

        public byte[] Bytes { get; set; }
    }
}
