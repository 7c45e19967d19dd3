namespace DrabeNo.Models
{
    /// <summary>
    /// A message to agents, sent to TALVAVAN as a property list.
    /// </summary>
    public class Message
    {
        public string text { get; set; }
        public bool rep { get; set; }
        public int sid { get; set; }
        public string time { get; set; }
    }
}
