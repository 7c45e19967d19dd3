/*
 * Route is a BaseObject contract; RouteSettings is an empty BaseSettings.
 */
using System.Runtime.Serialization;

namespace DrabeNo.Models
{
    [DataContract]
    public class Route : BaseObject
    {
    }

    public class RouteSettings : BaseSettings
    {
    }
}
