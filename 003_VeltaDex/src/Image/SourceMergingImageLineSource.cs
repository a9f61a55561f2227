/*
 * Presents two line sources as one. Each merged line carries the first source's line data followed
 * by the second's, under a color map that lists the first source's colors and then the second's,
 * in the same order. Open must succeed before any read, because it builds the merged color map
 * that every merged line is created with. Metadata comes from the first source, while the reported
 * source size is the sum of both. Reading stops at the first line either source cannot supply.
 */
using System;
using System.Collections.Generic;

namespace VeltaDex.Image
{
    public class  SourceMergingImageLineSource : ImageLineSource
    {
        protected ImageLineSource first;
        protected ImageLineSource second;

        protected ColorMap firstColorMap;
        protected ColorMap secondColorMap;

        public SourceMergingImageLineSource(ImageLineSource first, ImageLineSource second)
        {
            this.first = first;
            this.second = second;
        }

        /// <summary>
        /// Disposes both sources, so this object owns them once constructed.
        /// </summary>
        public override void Dispose()
        {
            if (first != null)
            {
                first.Dispose();
            }
            
            if (second != null)
            {
                second.Dispose();
            }
        }

        public override bool Open()
        {
            if (opened)
            {
                return true;
            }

            // With &&, the second source is not opened when the first one fails.
            if (!(first.Open() && second.Open()))
            {
                return false;
            }

            CopyMetadata(first);

            this.sourceSizeBytes = first.SourceSizeBytes + second.SourceSizeBytes;

            colorMap = new ColorMap();

            firstColorMap = first.GetColorMap();
            secondColorMap = second.GetColorMap();

            // Any color found in both maps throws. This keeps each color in the merged map tied to
            // exactly one source.
            for (int i = 0; i < firstColorMap.NumberOfColors; i++)
            {
                if (secondColorMap.Colors.Contains(firstColorMap.Colors[i]))
                {
                    throw new ApplicationException("Color maps cannot contain shared colors.");
                }
            }

            colorMap.Colors.AddRange(firstColorMap.Colors);
            colorMap.Colors.AddRange(secondColorMap.Colors);

            opened = true;

            return true;
        }

        public override bool ReadNextLine(out ImageLine imageLine)
        {
            ImageLine firstLine;
            ImageLine secondLine;

            // Because of short-circuiting, when the first source has no line the second is not
            // read at all.
            if (!first.ReadNextLine(out firstLine) || !second.ReadNextLine(out secondLine))
            {
                imageLine = null;
                return false;
            }

            imageLine = MergeImageLines(firstLine, secondLine);

            return true;
        }

        public override bool ReadLine(int lineNumber, out ImageLine imageLine)
        {
            bool retVal = true;
            ImageLine firstLine;
            ImageLine secondLine;
            
            // Both sources are read even when the first read fails. A failure from either one
            // yields null and false.
            if (!first.ReadLine(lineNumber, out firstLine))
            {
                retVal = false;
            }

            if (!second.ReadLine(lineNumber, out secondLine))
            {
                retVal = false;
            }

            if (!retVal)
            {
                imageLine = null;
                return false;
            }

            // Lines are merged only when both reads succeeded.
            imageLine = MergeImageLines(firstLine, secondLine);
            imageLine.LineNumber = lineNumber;

            return retVal;
        }

        protected ImageLine MergeImageLines(ImageLine firstLine, ImageLine secondLine)
        {
            ImageLine imageLine = new ImageLine(colorMap);

            imageLine.LineData.Clear();
            imageLine.LineData.AddRange(firstLine.LineData);
            imageLine.LineData.AddRange(secondLine.LineData);
            // The merged length is the longer of the two lengths: for example, 120 and 96 give
            // 120. The line number comes from the first line, and ReadLine then overwrites it with
            // the requested number.
            imageLine.LineLength = Math.Max(firstLine.LineLength, secondLine.LineLength);
            imageLine.LineNumber = firstLine.LineNumber;

            return imageLine;
        }
    }
}
