/*
 * Settings base type whose true public bool properties getRequest writes as tags.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace DrabeNo.Models
{
    public class BaseSettings
    {
    }
}
