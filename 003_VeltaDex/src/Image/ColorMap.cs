using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security;
using System.Runtime.InteropServices;
using VeltaDex.Global;
using System.Collections;
using System.Collections.Generic;

namespace VeltaDex.Image
{
    [Serializable()]
    /// <summary>
    /// This class define a predefined color map index
    /// Based on the Bitmap Pixel order;
    /// BGRBGRBGR...
    /// </summary>
    public class ColorMap:IEnumerable<string>
    {
        public ColorMap()
        {
            color = new List<string>();
        }

        /// <summary>
        /// Colors are stored lowercase. A duplicate that differs only by case is rejected.
        /// </summary>
        public ColorMap(IEnumerable<string> map) : this()
        {
            foreach (string c in map)
            {
                if (color.IndexOf(c.ToLower()) == -1)
                {
                    color.Add(c.ToLower());
                }
                else
                {
                    throw new ArgumentException("The map has duplicate colors.  Color = " + c);
                }
            }
        }

        #region IEnumerable<string> Members

        public IEnumerator<string> GetEnumerator()
        {
            return color.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return color.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Order matters: maps with the same colors in a different order are unequal.
        /// </summary>
        public static bool operator ==(ColorMap left, ColorMap right)
        {
            // Handle trivial case when both are the same ref
            // In any case, we only want to do a value compare, not in index compare
            if (Object.ReferenceEquals(left, right)) return true;

            // If either are null, return false
            if (((Object)left == null) || ((Object)right == null)) return false;

            // Check the number of colors first
            if (left.NumberOfColors != right.NumberOfColors) return false;

            // Do values comparison
            for (int i = 0; i < left.NumberOfColors; ++i)
            {
                if (left.color[i] != right.color[i])
                    return false;
            }

            return true;
        }

        public static bool operator !=(ColorMap left, ColorMap right)
        {
            return !(left == right);
        }

        /// <summary>
        /// A non-ColorMap argument makes the cast throw instead of returning false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (this == (ColorMap)obj);
        }

        public override int GetHashCode()
        {
            // The hash comes from the list reference, so value-equal maps can give different
            // hashes and this type does not work as a dictionary key.
            return color.GetHashCode();
        }

        public int NumberOfColors => color.Count;

        public List<string> Colors
        {
            get
            {
                return color;
            }
            set
            {
                // Assigning here skips the lowercase and duplicate checks the constructor does.
                color = value;
            }
        }

        public string this[int index]
        {
            get
            {
                if (index < 0 || index >= this.NumberOfColors) throw new IndexOutOfRangeException();
                return color[index];
            }
        }
        List<string> color;
    }
}
