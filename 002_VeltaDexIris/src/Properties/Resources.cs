using System;
using System.Drawing;
using System.IO;

namespace VeltaDex.Iris.Properties
{
    /// <summary>
    /// The program's resources. The original artwork is not part of the sources, so the window
    /// icon is a blank (fully transparent) 32x32 icon made in code.
    /// </summary>
    internal class Resources
    {
        private static Icon t660Icon;

        /// <summary>
        /// The icon of every window of the program.
        /// </summary>
        internal static Icon T660_Icon_32x32_3
        {
            get
            {
                if (t660Icon == null)
                    t660Icon = BlankIcon(32);
                return t660Icon;
            }
        }

        /// <summary>
        /// Builds a one-image .ico file (32 bits per pixel, all pixels transparent) and loads it.
        /// </summary>
        private static Icon BlankIcon(int size)
        {
            int xorBytes = size * size * 4;
            int andBytes = size * ((size + 31) / 32) * 4;
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            // ICONDIR: reserved, type 1 (icon), one image
            writer.Write((short)0);
            writer.Write((short)1);
            writer.Write((short)1);
            // ICONDIRENTRY: size, no palette, one plane, 32 bpp, image bytes, offset of the image
            writer.Write((byte)size);
            writer.Write((byte)size);
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((short)1);
            writer.Write((short)32);
            writer.Write(40 + xorBytes + andBytes);
            writer.Write(6 + 16);
            // BITMAPINFOHEADER: the height counts the colour rows and the mask rows
            writer.Write(40);
            writer.Write(size);
            writer.Write(size * 2);
            writer.Write((short)1);
            writer.Write((short)32);
            writer.Write(0);
            writer.Write(xorBytes + andBytes);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            // Colour rows (alpha 0) and mask rows
            writer.Write(new byte[xorBytes + andBytes]);
            writer.Flush();

            stream.Position = 0;
            return new Icon(stream);
        }
    }
}
