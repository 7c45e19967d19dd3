/*
 * Restriction and RestrictionSettings add no members to their bases.
 */
using System.Runtime.Serialization;

namespace DrabeNo.Models
{
    [DataContract]
    public class Restriction : BaseObject
    {
    }

    public class RestrictionSettings : BaseSettings
    {
    }
}
