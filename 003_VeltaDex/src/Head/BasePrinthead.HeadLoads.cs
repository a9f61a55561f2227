namespace VeltaDex.Head
{
    public abstract partial class BasePrinthead
    {
        /// <summary>
        /// imageData holds one byte per line (nozzle) in load order: 8 columns of 1-bit pixels.
        /// Each column becomes one load with the nozzles' pixels packed 8 to a byte.
        /// </summary>
        protected virtual void MakeHeadLoadChunk1Bpp(byte[] imageData)
        {
            TransposeChunk(imageData, 1);
        }

        /// <summary>
        /// imageData holds two bytes per line: 8 columns of 2-bit pixels, giving 8 loads with 4
        /// nozzles to a byte.
        /// </summary>
        protected virtual void MakeHeadLoadChunk2Bpp(byte[] imageData)
        {
            TransposeChunk(imageData, 2);
        }

        /// <summary>
        /// imageData holds four bytes per line: 8 columns of 4-bit pixels, giving 8 loads with 2
        /// nozzles to a byte.
        /// </summary>
        protected virtual void MakeHeadLoadChunk4Bpp(byte[] imageData)
        {
            TransposeChunk(imageData, 4);
        }

        /// <summary>
        /// Transposes the bpp bytes of each line into one load per pixel column (8 columns, 6 for
        /// 3 bpp packed as 4), first column first. Nozzle n sits at pixel n of the load, most
        /// significant bits first.
        /// </summary>
        private void TransposeChunk(byte[] imageData, int bitsPerPixel)
        {
            int bytesPerLine = this.bpp;
            int linesInChunk = imageData.Length / bytesPerLine;
            int perByte = 8 / bitsPerPixel;
            int columns = bytesPerLine * perByte;
            int pixelMask = (1 << bitsPerPixel) - 1;

            for (int column = 0; column < columns; column++)
            {
                HeadLoad load = new HeadLoad(bytesPerLoad);
                int inByte = column / perByte;
                int inShift = 8 - bitsPerPixel * (column % perByte + 1);
                for (int nozzle = 0; nozzle < linesInChunk; nozzle++)
                {
                    int outByte = nozzle / perByte;
                    if (outByte >= load.Count)
                    {
                        break;
                    }
                    int value = (imageData[nozzle * bytesPerLine + inByte] >> inShift) & pixelMask;
                    int outShift = 8 - bitsPerPixel * (nozzle % perByte + 1);
                    load[outByte] |= (byte)(value << outShift);
                }
                swath.Add(load);
            }
        }
    }
}
