/*
 * Settings subtype with no properties, so getRequest writes no tags for it.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace DrabeNo.Models
{
    public class ListSettings : BaseSettings
    {
    }
}
