using System.Collections.Generic;

namespace VeltaDex.Head
{
    public partial class HeadSwath
    {
        /// <summary>
        /// The header bytes, then every load in order, padded with zeros to a whole number of
        /// blockSize blocks.
        /// </summary>
        public byte[] ToBytes(int blockSize)
        {
            List<byte> data = new List<byte>();
            if (this.headerBytes != null)
            {
                data.AddRange(this.headerBytes);
            }
            foreach (HeadLoad load in this.headLoads)
            {
                data.AddRange(load.LoadData);
            }
            Helper.AlignToBlock(data, blockSize);
            return data.ToArray();
        }
    }
}
