/*
 * Stacks BasicZone subzones vertically into one zone spanning positions startPos to endPos (both
 * inclusive) of a larger sequence. GetColorLine maps a position to a line of the subzone it falls
 * in, following the order in which subzones were added. ComplimentSubZones rewrites the subzones
 * in place, line by line, so that together they set every bit exactly once, then verifies the
 * result.
 */
using System;
using System.Collections.Generic;

namespace VeltaDex.Image
{
    public class TileZone
    {
        private List<BasicZone> subZones;
        private int startPos;
        private int endPos;
        private string name;

        /// <summary>
        /// name of this zone.
        /// </summary>
        public string Name { get { return name; } }

        /// <summary>
        /// Start of the zone in relation to all other zones of the same type.
        /// </summary>
        public int StartPosition
        {
            get { return startPos; }
            set { startPos = value; }
        }

        /// <summary>
        /// End of the zone in relation to all other zones of the same type.
        /// </summary>
        public int EndPosition
        {
            get { return endPos; }
            set { endPos = value; }
        }

        public int NumberOfSubZones
        {
            get { return subZones.Count; }
        }

        /// <summary>
        /// Starts with no subzones. The position range is not checked against their total height.
        /// </summary>
        public TileZone(string name, int startPos, int endPos)
        {
            this.name = name;
            this.startPos = startPos;
            this.endPos = endPos;
            subZones = new List<BasicZone>();
        }

        /// <summary>
        /// Each subzone is deep-copied through the BasicZone copy constructor, so changes to the
        /// copy leave tz untouched.
        /// </summary>
        public TileZone(TileZone tz)
        {
            this.name = tz.name;
            this.startPos = tz.startPos;
            this.endPos = tz.endPos;
            this.subZones = new List<BasicZone>(tz.subZones.Count);

            for (int i = 0; i < tz.subZones.Count; i++)
            {
                subZones.Add(new BasicZone(tz.subZones[i]));
            }
        }

        public void RotateShiftX(int length)
        {
            for (int i = 0; i < subZones.Count; i++)
            {
                subZones[i].RotateShiftX(length);
            }
        }

        /// <summary>
        /// The zone is stored by reference, not copied. Its place in the list decides where its
        /// lines fall in GetColorLine.
        /// </summary>
        public void AddSubZone(BasicZone zone)
        {
            subZones.Add(zone);
        }

        /// <summary>
        /// Requires at least two subzones of equal height. Narrower subzones are widened by
        /// DupExpand to the widest width, so the lines combined below have equal lengths.
        /// </summary>
        public void ComplimentSubZones()
        {
            if (subZones.Count < 2)
            {
                throw new Exception("at least 2 subZones are needed for doing compliment");
            }
            int maxWidth = subZones[0].Width;
            int height = subZones[0].Height;
            for (int i = 1; i < subZones.Count; i++)
            {
                if (height != subZones[i].Height)
                {
                    throw new Exception("zone height does not match");
                }
            }
            for (int i = 1; i < subZones.Count; i++)
            {
                if (maxWidth < subZones[i].Width)
                {
                    maxWidth = subZones[i].Width;
                }
            }
            for (int i = 0; i < subZones.Count; i++)
            {
                subZones[i].DupExpand(maxWidth - subZones[i].Width, 0);
            }
            ColorLine cl_old;
            // For each line, cl_old accumulates the OR of the subzones handled so far. Each middle
            // subzone passes through EnsureANDResultIsZero against it before being added. The last
            // subzone's line is filled with the inverse of the accumulated line.
            for (int j = 0; j < height; j++)
            {
                cl_old = subZones[0][j];
                for (int i = 1; i < subZones.Count; i++)
                {
                    if (i == subZones.Count - 1)
                    {    // last subZone gets the inverse of the old
                        subZones[i][j].FillLine(ColorLine.INVERT(cl_old));
                    }
                    else
                    {
                        ColorLine.EnsureANDResultIsZero(subZones[i][j], cl_old);
                        cl_old = ColorLine.OR(subZones[i][j], cl_old);
                    }
                }
            }
            ColorLine cl_or, cl_and;
            // Checks that, for every element, the OR of all subzones is 255 and the AND is 0;
            // otherwise an exception is thrown. For example, 0x0F and 0xF0 pass, while 0x0F and
            // 0xFF fail the AND test.
            for (int j = 0; j < height; j++)
            {
                cl_or = subZones[0][j];
                cl_and = subZones[0][j];
                for (int i = 1; i < subZones.Count; i++)
                {
                    cl_or = ColorLine.OR(subZones[i][j], cl_or);
                    cl_and = ColorLine.AND(subZones[i][j], cl_and);
                }
                for (int i = 0; i < cl_or.Length; i++)
                {
                    if (cl_or[i] != 255 || cl_and[i] != 0)
                    {
                        throw new Exception("ComplimentSubZones() not working right");
                    }
                }
            }
        }

        public ColorLine GetColorLine(int index)
        {
            int newIndex;
            ColorLine retVal = null;
            if (index >= startPos && index <= endPos)
            {
                newIndex = index - startPos;
                for (int i = 0; i < subZones.Count; i++)
                {
                    if (newIndex < subZones[i].Height)
                    {
                        retVal = subZones[i][newIndex];
                        break;
                    }
                    newIndex -= subZones[i].Height;
                }
            }
            return retVal;
        }
    }
}
