using System.Collections.Generic;

namespace VeltaDex.Image
{
    /// <summary>
    /// A tile is a fixed-size area whose lines are composed by OR-ing the colour lines of every
    /// zone that covers them.
    /// </summary>
    public class Tile
    {
        private List<TileZone> zones;
        private string name;
        private int width;
        private int height;

        public string Name
        {
            get { return name; }
        }
        public int NumberOfZones
        {
            get { return zones.Count; }
        }
        public int Height
        {
            get
            {
                return height;
            }
        }
        public int Width
        {
            get
            {
                return width;
            }
        }

        public Tile(string name, int width, int height)
        {
            this.width = width;
            this.height = height;
            this.name = name;
            this.zones = new List<TileZone>();
        }

        /// <summary>
        /// Deep copy: each zone is cloned, so shifting the new tile's zones leaves the source tile
        /// untouched.
        /// </summary>
        public Tile( Tile tile, string name )
        {
            this.name = name;
            this.width = tile.width;
            this.height = tile.height;
            this.zones = new List<TileZone>(tile.NumberOfZones);

            for (int i = 0; i < tile.NumberOfZones; i++)
            {
                this.zones.Add(new TileZone(tile.zones[i]));
            }
        }
        /// <summary>
        /// Shifts every zone by the same amount, so zones keep their positions relative to each
        /// other.
        /// </summary>
        public void RotateShiftX(int length)
        {
            for (int i = 0; i < zones.Count; i++)
            {
                zones[i].RotateShiftX(length);
            }
        }

        public void AddZone(TileZone tz)
        {
            zones.Add(tz);
        }

        /// <summary>
        /// Returns a color line that defines the requested tile line.  Note
        /// that multiple zones may define a single tile line.
        /// </summary>
        /// <param name="index">the index of the tile line requested.</param>
        /// <param name="line">[out] the color line that defines the image data
        /// for the requested line of the tile.  If no zones overlap this line index,
        /// a blank color line is returned.</param>
        /// <returns>the number of color lines used to compose the tile line.</returns>
        public int GetTileColorLine(int index, out ColorLine line)
        {
            int lineCount = 0;
            line = null;
            // An index outside 0..height-1 leaves line null and returns 0, so callers must check
            // the count before using the line.
            if ((index > -1) && (index < height))
            {
                for (int i = 0; i < zones.Count; i++)
                {
                    ColorLine tmp = zones[i].GetColorLine(index);
                    if (null != tmp)
                    {
                        if (null == line)
                        {
                            line = tmp;
                        }
                        else
                        {
                            // Overlapping zones are merged bitwise, so a dot set by any zone is
                            // printed.
                            line = ColorLine.OR(line, tmp);
                        }
                        lineCount++;
                    }
                }
                // if (we didn't find any color lines that defined
                // the tile line index, return an empty color line.
                if (null == line)
                {
                    // A line no zone covers still yields a blank line of the tile width and a
                    // count of 1, so the caller cannot tell it from a single-zone line.
                    line = new ColorLine(this.name, width);
                    lineCount++;
                }
            }
            return lineCount;
        }
    }


}
