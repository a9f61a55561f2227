using System;
using System.Drawing;
using System.IO;

namespace VeltaDex.Image
{
    public partial class VELVOVOFile2
    {
        /// <summary>
        /// Loads the preview bitmap stored at previewOffset. A block that holds no bitmap (never
        /// written, all zeros, or past the end of the file) leaves no preview.
        /// </summary>
        protected virtual void ReadImagePreview()
        {
            if (imagePreview != null)
            {
                imagePreview.Dispose();
            }
            imagePreview = ReadPreviewBitmap(velvovoStream, previewOffset, previewBlockSize);
        }

        /// <summary>
        /// Reads the block of size bytes at offset and decodes it as a BMP; null when the block
        /// does not start with a bitmap.
        /// </summary>
        internal static Bitmap ReadPreviewBitmap(Stream stream, long offset, long size)
        {
            if ((size <= 0) || (offset + 2 > stream.Length))
            {
                return null;
            }
            byte[] block = new byte[(int)Math.Min(size, stream.Length - offset)];
            stream.Seek(offset, SeekOrigin.Begin);
            int read = 0;
            while (read < block.Length)
            {
                int count = stream.Read(block, read, block.Length - read);
                if (count <= 0)
                {
                    break;
                }
                read += count;
            }
            if ((read < 2) || (block[0] != (byte)'B') || (block[1] != (byte)'M'))
            {
                return null;
            }
            using (MemoryStream ms = new MemoryStream(block, 0, read))
            using (Bitmap stored = new Bitmap(ms))
            {
                // a copy, so the bitmap does not depend on the memory stream
                return new Bitmap(stored);
            }
        }

        /// <summary>
        /// Turns factor bytes of 1-bit cyan, magenta, yellow and black planes into factor * 8 RGB
        /// pixels; black wins over the other colors.
        /// </summary>
        private RGBVector[] ConvertImageLine(byte[] c, byte[] m, byte[] y, byte[] k, int factor)
        {
            RGBVector[] pixels = new RGBVector[factor * 8];
            CMYKVector cmyk = new CMYKVector();
            for (int i = 0; i < factor; i++)
            {
                for (int bit = 0; bit < 8; bit++)
                {
                    int mask = 0x80 >> bit;
                    cmyk.C = ((c[i] & mask) != 0) ? 1 : 0;
                    cmyk.M = ((m[i] & mask) != 0) ? 1 : 0;
                    cmyk.Y = ((y[i] & mask) != 0) ? 1 : 0;
                    cmyk.K = ((k[i] & mask) != 0) ? 1 : 0;
                    pixels[i * 8 + bit] = cmyk.ConvertToRGB();
                }
            }
            return pixels;
        }
    }
}
