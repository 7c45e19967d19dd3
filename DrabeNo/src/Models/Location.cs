/*
 * Location and LocationSettings add nothing to BaseObject and BaseSettings.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
namespace DrabeNo.Models
{
    [DataContract]
    public class Location : BaseObject
    {
    }
    public class LocationSettings : BaseSettings
    {
    }
}
