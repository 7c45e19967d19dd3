/*
 * InboundNumber and its settings type add nothing to their base classes.
 */
using System.Runtime.Serialization;

namespace DrabeNo.Models
{
    [DataContract]
    public class InboundNumber : BaseObject
    {
    }

    public class InboundNumberSettings : BaseSettings
    {
    }
}
