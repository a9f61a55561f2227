/*
 * Builds a new image line in which each color plane is expanded through a lookup table. Every
 * source byte is replaced by bppMultiplier bytes, using the color's own table or the shared
 * conversionTable.
 */
using System.Collections.Generic;

namespace VeltaDex.Image
{
    public partial class UpscaleImageLineSource2To4
    {
        /// <summary>
        /// Each source byte becomes the bppMultiplier bytes of its color's conversion table, so
        /// pixel order stays left to right.
        /// </summary>
        protected ImageLine ConvertImageLine(ImageLine inputLine)
        {
            int i, j, idx;
            ColorLine lineRead;

            ImageLine imageLine = new ImageLine();
            imageLine.LineNumber = inputLine.LineNumber;
            imageLine.LineColorMap = inputLine.LineColorMap;
            // Length scales with the multiplier, e.g. a 100-byte line with bppMultiplier 2 becomes
            // 200 bytes.
            imageLine.LineLength = inputLine.LineLength * bppMultiplier;

            for (idx = 0; idx < inputLine.LineData.Count; idx++)
            {
                lineRead = inputLine.LineData[idx];
                Dictionary<byte, byte[]> table;
                // Colors without an entry in colorConversions fall back to the shared
                // conversionTable.
                if (!colorConversions.TryGetValue(lineRead.ColorName, out table))
                {
                    table = conversionTable;
                }
                ColorLine lineWrite =
                    new ColorLine(lineRead.ColorName, lineRead.Length * bppMultiplier);
                byte[] linePosPtr = lineRead.LineData;
                for (i = 0; i < lineRead.Length; i++)
                {
                    byte[] converted = table[linePosPtr[i]];
                    for (j = 0; j < bppMultiplier; j++)
                    {
                        // Source byte i fills output bytes i*bppMultiplier to
                        // i*bppMultiplier+bppMultiplier-1, e.g. with multiplier 2, byte 3 fills
                        // bytes 6 and 7.
                        lineWrite.LineData[i * bppMultiplier + j] = converted[j];
                    }
                }

                imageLine.LineData.Add(lineWrite);
            }

            return imageLine;
        }
    }
}
