using System;

namespace VeltaDex.Image
{
    /// <summary>
    /// Filling, masking, shifting and the bitwise operations on color lines. Pixels run from the
    /// most significant bit of byte 0 onwards, so shifting right moves them toward the end.
    /// </summary>
    public partial class ColorLine
    {
        /// <summary>
        /// Takes the color name and copies data into the line from byte fillIndex on, growing the
        /// line when it is too short; bytes outside the copied range keep their values. Null data
        /// leaves the bytes as they are.
        /// </summary>
        public void FillLine(string color, byte[] data, int fillIndex)
        {
            colorName = color;
            if (data == null)
            {
                return;
            }
            int needed = fillIndex + data.Length;
            if (lineData == null)
            {
                lineData = new byte[needed];
            }
            else if (lineData.Length < needed)
            {
                Array.Resize(ref lineData, needed);
            }
            Array.Copy(data, 0, lineData, fillIndex, data.Length);
        }

        /// <summary>
        /// Clears every pixel; the length stays.
        /// </summary>
        public void BlankLineData()
        {
            if (lineData != null)
            {
                Array.Clear(lineData, 0, lineData.Length);
            }
        }

        /// <summary>
        /// ANDs the mask into the line from byte offset on: a pixel stays only where the mask has
        /// its bits set. Bytes the mask does not reach stay as they are; a null mask does nothing.
        /// </summary>
        public void MaskWith(ColorLine maskLine, int offset)
        {
            if ((maskLine == null) || (maskLine.lineData == null) || (lineData == null))
            {
                return;
            }
            for (int i = 0; (i < maskLine.lineData.Length) && (offset + i < lineData.Length); i++)
            {
                if (offset + i >= 0)
                {
                    lineData[offset + i] &= maskLine.lineData[i];
                }
            }
        }

        /// <summary>
        /// Moves the pixels bits toward the end of the line. The line grows by the bytes needed,
        /// so no pixel is lost; the start is filled with zeros. A negative count shifts left.
        /// </summary>
        public void ShiftRight(int bits)
        {
            if (bits < 0)
            {
                ShiftLeft(-bits);
                return;
            }
            if ((lineData == null) || (bits == 0))
            {
                return;
            }
            int byteShift = bits / 8;
            int bitShift = bits % 8;
            int newLength = lineData.Length + byteShift + (bitShift != 0 ? 1 : 0);
            byte[] shifted = new byte[newLength];
            for (int i = 0; i < lineData.Length; i++)
            {
                int value = lineData[i] << (8 - bitShift);
                shifted[i + byteShift] |= (byte)(value >> 8);
                if (bitShift != 0)
                {
                    shifted[i + byteShift + 1] |= (byte)(value & 0xFF);
                }
            }
            lineData = shifted;
        }

        /// <summary>
        /// Moves the pixels bits toward the start of the line; the first bits are dropped and the
        /// end is filled with zeros. The length stays. A negative count shifts right.
        /// </summary>
        public void ShiftLeft(int bits)
        {
            if (bits < 0)
            {
                ShiftRight(-bits);
                return;
            }
            if ((lineData == null) || (bits == 0))
            {
                return;
            }
            int byteShift = bits / 8;
            int bitShift = bits % 8;
            byte[] shifted = new byte[lineData.Length];
            for (int i = 0; i < shifted.Length; i++)
            {
                int src = i + byteShift;
                int high = (src < lineData.Length) ? lineData[src] : 0;
                int low = (src + 1 < lineData.Length) ? lineData[src + 1] : 0;
                shifted[i] = (byte)(((high << 8 | low) << bitShift) >> 8);
            }
            lineData = shifted;
        }

        public void RemoveEvensOrOdds1Bpp(bool startWithEvens)
        {
            RemoveEvensOrOdds(1, startWithEvens);
        }

        public void RemoveEvensOrOdds2Bpp(bool startWithEvens)
        {
            RemoveEvensOrOdds(2, startWithEvens);
        }

        public void RemoveEvensOrOdds4Bpp(bool startWithEvens)
        {
            RemoveEvensOrOdds(4, startWithEvens);
        }

        /// <summary>
        /// Keeps every other pixel, packed together, which halves the line length in bytes. With
        /// startWithEvens the kept pixels are 0, 2, 4 ...; otherwise 1, 3, 5 ...
        /// </summary>
        private void RemoveEvensOrOdds(int bitsPerPixel, bool startWithEvens)
        {
            if (lineData == null)
            {
                return;
            }
            int pixelsPerByte = 8 / bitsPerPixel;
            int pixelMask = (1 << bitsPerPixel) - 1;
            int pixelCount = lineData.Length * pixelsPerByte;
            byte[] kept = new byte[lineData.Length / 2];
            int outPixel = 0;
            for (int pixel = startWithEvens ? 0 : 1; pixel < pixelCount; pixel += 2, outPixel++)
            {
                int outByte = outPixel / pixelsPerByte;
                if (outByte >= kept.Length)
                {
                    break;
                }
                int inShift = 8 - bitsPerPixel * (pixel % pixelsPerByte + 1);
                int outShift = 8 - bitsPerPixel * (outPixel % pixelsPerByte + 1);
                int value = (lineData[pixel / pixelsPerByte] >> inShift) & pixelMask;
                kept[outByte] |= (byte)(value << outShift);
            }
            lineData = kept;
        }

        public static ColorLine AND(ColorLine a, ColorLine b)
        {
            return Combine(a, b, (x, y) => x & y);
        }

        public static ColorLine OR(ColorLine a, ColorLine b)
        {
            return Combine(a, b, (x, y) => x | y);
        }

        public static ColorLine XOR(ColorLine a, ColorLine b)
        {
            return Combine(a, b, (x, y) => x ^ y);
        }

        /// <summary>
        /// A new line with every bit of a toggled.
        /// </summary>
        public static ColorLine INVERT(ColorLine a)
        {
            ColorLine result = new ColorLine(a.colorName, a.Length);
            for (int i = 0; i < a.Length; i++)
            {
                result.lineData[i] = (byte)~a.lineData[i];
            }
            return result;
        }

        /// <summary>
        /// Throws when a and b have a pixel set in the same place.
        /// </summary>
        public static void EnsureANDResultIsZero(ColorLine a, ColorLine b)
        {
            int length = Math.Min(a.Length, b.Length);
            for (int i = 0; i < length; i++)
            {
                if ((a.lineData[i] & b.lineData[i]) != 0)
                {
                    throw new Exception(String.Format("Lines overlap at byte {0}.", i));
                }
            }
        }

        /// <summary>
        /// A new line with a's bits rotated shift bits toward the start; the bits that leave the
        /// start come back in at the end. A negative shift rotates toward the end.
        /// </summary>
        public static ColorLine RotateShift(ColorLine a, int shift)
        {
            int length = a.Length;
            ColorLine result = new ColorLine(a.colorName, length);
            int totalBits = length * 8;
            if (totalBits == 0)
            {
                return result;
            }
            shift = ((shift % totalBits) + totalBits) % totalBits;
            for (int bit = 0; bit < totalBits; bit++)
            {
                int from = (bit + shift) % totalBits;
                if ((a.lineData[from / 8] & (0x80 >> (from % 8))) != 0)
                {
                    result.lineData[bit / 8] |= (byte)(0x80 >> (bit % 8));
                }
            }
            return result;
        }

        /// <summary>
        /// A new line that is a mirrored at one bit per pixel.
        /// </summary>
        public static ColorLine Reverse(ColorLine a)
        {
            ColorLine result = a.Clone();
            result.Reverse1Bpp();
            return result;
        }

        /// <summary>
        /// A new line width bytes longer than a, the added bytes repeating a from its start.
        /// </summary>
        public static ColorLine DupExpand(ColorLine a, int width)
        {
            int length = a.Length;
            ColorLine result = new ColorLine(a.colorName, length + width);
            for (int i = 0; (length > 0) && (i < length + width); i++)
            {
                result.lineData[i] = a.lineData[i % length];
            }
            return result;
        }

        /// <summary>
        /// A new line of a's color and length, byte by byte op(a, b); bytes past b's end use 0.
        /// </summary>
        private static ColorLine Combine(ColorLine a, ColorLine b, Func<int, int, int> op)
        {
            ColorLine result = new ColorLine(a.colorName, a.Length);
            for (int i = 0; i < a.Length; i++)
            {
                int other = (i < b.Length) ? b.lineData[i] : 0;
                result.lineData[i] = (byte)op(a.lineData[i], other);
            }
            return result;
        }
    }
}
