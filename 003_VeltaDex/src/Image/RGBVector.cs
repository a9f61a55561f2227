/*
 * Plain mutable red, green and blue integers, filled by CMYKVector.ConvertToRGB and read by the
 * preview painter, where Color.FromArgb needs each value in 0–255.
 */
namespace VeltaDex.Image
{
    class RGBVector
    {
        private int r;
        private int g;
        private int b;

        public int R
        {
            get { return r; }
            set { r = value; }
        }
        public int G
        {
            get { return g; }
            set { g = value; }
        }
        public int B
        {
            get { return b; }
            set { b = value; }
        }

        public RGBVector()
        { }// constructor

    }// class RGBVector
}
