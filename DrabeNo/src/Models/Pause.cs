/*
 * Pause is a plain BaseObject contract; PauseSettings is a plain BaseSettings.
 */
using System.Runtime.Serialization;

namespace DrabeNo.Models
{
    [DataContract]
    public class Pause : BaseObject
    {
    }

    public class PauseSettings : BaseSettings
    {
    }
}
