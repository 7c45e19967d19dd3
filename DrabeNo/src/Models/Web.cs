/*
 * Web and WebSettings add no members to their base classes.
 */
using System.Runtime.Serialization;

namespace DrabeNo.Models
{
    [DataContract]
    public class Web : BaseObject
    {
    }

    public class WebSettings : BaseSettings
    {
    }
}
