using Force.Crc32;

namespace DrabeNo.Helpers
{
    /// <summary>
    /// The standard CRC-32 of a part, as TALVAVAN sends it with each part of a file.
    /// </summary>
    public class Crc32
    {
        public uint CrcValue { get; private set; }

        public void ComputeHash(byte[] bytes)
        {
            CrcValue = Crc32Algorithm.Compute(bytes);
        }
    }
}
