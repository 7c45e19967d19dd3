using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace DrabeNo.JSONHelpers
{
    /// <summary>
    /// The arguments of a JSON request, by name.
    /// </summary>
    public class JSONParams : Dictionary<string, JToken>
    {
    }
}
