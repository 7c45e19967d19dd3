/*
 * Pairs a short result code and a response object with its JSONRequest.
 */
namespace DrabeNo.JSONHelpers
{
    public class JSONResponse
    {
        public short Result { get; set; }
        public object Response { get; set; }
        public JSONRequest Request { get; set; }
    }
}
