using System.Runtime.Serialization;

namespace DrabeNo.Models
{
    /// <summary>
    /// What the CAPI, coding, inbound and outbound groups share.
    /// </summary>
    [DataContract]
    public class Group : BaseObject
    {
    }
}
