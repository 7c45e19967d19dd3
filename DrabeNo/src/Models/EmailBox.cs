/*
 * EmailBox adds no members to BaseObject; EmailBoxSettings adds none to BaseSettings.
 */
using System.Runtime.Serialization;

namespace DrabeNo.Models
{
    [DataContract]
    public class EmailBox : BaseObject
    {
    }

    public class EmailBoxSettings : BaseSettings
    {
    }
}
