/*
 * Holds one JSON call for the service's stream endpoints. Command picks the operation and
 * Arguments holds its named inputs. Id and Finished are set on the echoed copy to report a query
 * id and whether its result is ready.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DrabeNo.JSONHelpers
{
    public class JSONRequest
    {
        private string command;
        private JSONParams args;   
        [JsonProperty("Command")]
        public string Command
        {
            get { return command; }
            set
            {
                command = value;
            }
        }

        [JsonProperty("Arguments")]
        public JSONParams Arguments
        {
            get { return args; }
            set
            {
                args = value;
            }
        }

        public int Id { get; set; }

        public bool Finished { get; set; }
    }
}
