/*
 * Holds an XML-serializable list of color blocks and compares it, by color only, with another
 * RemappingColorMap or with an Image.ColorMap. The Contains overloads look up each color of the
 * other map among this map's blocks. The equality operators first require equal counts and then
 * defer to Contains, so the order of the blocks does not matter.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VeltaDex.Iris
{
    [Serializable]
    public class RemappingColorMap
    {
        [XmlArray("blocks")]
        [XmlArrayItem("colorBlock", typeof(ColorMapBlock))]
        public List<ColorMapBlock> ColorBlocks;

        /// <summary>
        /// Returns true only when every color in compare matches the Color of some block here. An
        /// empty compare gives true, and a null one gives false.
        /// </summary>
        public bool Contains(RemappingColorMap compare)
        {
            if ((object)compare == null) { return false; }

            for (int i = 0; i < compare.ColorBlocks.Count; i++)
            {
                // Each color is found by a linear Find, so the work grows with the product of the
                // two counts.
                if (ColorBlocks.Find(block => block.Color == compare.ColorBlocks[i].Color) == null) { return false; }
            }
            return true;
        }
        public bool Contains(Image.ColorMap compare)
        {
            if (compare == null) { return false; }

            for (int i = 0; i < compare.NumberOfColors; i++)
            {
                if (ColorBlocks.Find(block => block.Color == compare.Colors[i]) == null) { return false; }
            }
            return true;
        }

        /// <summary>
        ///     Compares two colormaps for equality
        /// </summary>
        public static bool operator ==(RemappingColorMap left, RemappingColorMap right)
        {
            // This also returns true when both arguments are null.
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            // Sizes must match first, because Contains alone only shows that right's colors appear
            // among left's.
            if (left.ColorBlocks.Count != right.ColorBlocks.Count) { return false; }

            return left.Contains(right);
        }

        public static bool operator !=(RemappingColorMap left, RemappingColorMap right)
        {
            return !(left == right);
        }

        public static bool operator ==(RemappingColorMap left, Image.ColorMap right)
        {
            // When both arguments are null, this returns true.
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            if (left.ColorBlocks.Count != right.NumberOfColors) { return false; }

            return left.Contains(right);
        }

        public static bool operator !=(RemappingColorMap left, Image.ColorMap right)
        {
            return !(left == right);
        }

        public static bool operator ==(Image.ColorMap left, RemappingColorMap right)
        {
            // Forwards to the RemappingColorMap-first operator, so either argument order gives the
            // same result.
            return right == left;
        }
        public static bool operator !=(Image.ColorMap left, RemappingColorMap right)
        {
            return !(right == left);
        }
    }
}
