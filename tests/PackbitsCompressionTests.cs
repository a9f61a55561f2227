/*
 * Checks that PackbitsCompression encodes a mix of repeated and single bytes into fewer bytes that
 * decode back unchanged, and that empty input encodes to zero bytes.
 */
using System.Linq;
using VeltaDex.Global;
using Xunit;

namespace VeltaDex.Tests
{
    public class PackbitsCompressionTests
    {
        static byte[] Decode(byte[] packed, int packedLength, int size)
        {
            byte[] output = new byte[size];
            int index = 0;
            // The reader hands out packed bytes in order and returns false once all packedLength
            // bytes are used, which ends the decode; the output is cut to the count Decode
            // returns.
            int written = PackbitsCompression.Decode(output, 0, (out byte b) =>
            {
                b = index < packedLength ? packed[index] : (byte)0;
                return index++ < packedLength;
            });
            return output.Take(written).ToArray();
        }

        [Fact]
        public void EncodeThenDecodeGivesTheRawBytesBack()
        {
            // Fourteen bytes, with runs of five 7s and three 0s among single bytes.
            byte[] raw = { 7, 7, 7, 7, 7, 1, 2, 3, 9, 9, 4, 0, 0, 0 };
            byte[] packed = new byte[64];
            int packedLength = PackbitsCompression.Encode(packed, 0, raw, raw.Length);

            Assert.True(packedLength < raw.Length);
            Assert.Equal(raw, Decode(packed, packedLength, 64));
        }

        [Fact]
        public void EmptyInputEncodesToNothing()
        {
            Assert.Equal(0, PackbitsCompression.Encode(new byte[4], 0, new byte[0], 0));
        }
    }
}
