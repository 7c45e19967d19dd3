/*
 * Skill and SkillSettings add no members to their base classes.
 */
using System.Runtime.Serialization;

namespace DrabeNo.Models
{
    [DataContract]
    public class Skill : BaseObject
    {
    }

    public class SkillSettings : BaseSettings
    {
    }
}
