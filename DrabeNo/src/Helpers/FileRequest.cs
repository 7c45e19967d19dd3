namespace DrabeNo.Helpers
{
    /// <summary>
    /// A download in progress: how far it is and how it ended.
    /// </summary>
    public class FileRequest
    {
        public long Id { get; set; }
        public string File { get; set; }
        public int Progress { get; set; }
        public int Received { get; set; }
        public int Total { get; set; }
        public int ReturnCode { get; set; }
        public bool Answered { get; set; }
    }
}
