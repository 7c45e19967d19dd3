/*
 * Project and ProjectSettings add no members to their base classes.
 */
using System.Runtime.Serialization;

namespace DrabeNo.Models
{
    [DataContract]
    public class Project : BaseObject
    {
    }

    public class ProjectSettings : BaseSettings
    {
    }
}
