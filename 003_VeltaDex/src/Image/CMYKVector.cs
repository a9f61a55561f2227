/*
 * Holds four integer ink values and turns them into an RGBVector. ConvertToRGB folds black into
 * each ink, keeps each result in a temp field, then scales its inverse to 0–255.
 */
namespace VeltaDex.Image
{
    class CMYKVector
    {
        private int c;
        private int m;
        private int y;
        private int k;

        //temp vars
        private int tempc;
        private int tempm;
        private int tempy;


        public CMYKVector()
        { }// constructor

        public int C
        {
            get { return c; }
            set { c = value; }
        }

        public int M
        {
            get { return m; }
            set { m = value; }
        }

        public int Y
        {
            get { return y; }
            set { y = value; }
        }
        public int K
        {
            get { return k; }
            set { k = value; }
        }

        public RGBVector ConvertToRGB()
        {
            RGBVector rgb = new RGBVector();

            // Each ink is blended with black; with 0/1 inputs, k=1 makes every temp value 1
            // (channel 0), c=1,k=0 gives R=(1-1)*255=0, and c=0,k=0 gives R=255.
            this.tempc = this.c * (1 - this.k) + this.k;
            this.tempm = this.m * (1 - this.k) + this.k;
            this.tempy = this.y * (1 - this.k) + this.k;
           
            rgb.R = (1 - this.tempc) * 255;
            rgb.G = (1 - this.tempm) * 255;
            rgb.B = (1 - this.tempy) * 255;

            return rgb;
        }// ConvertToRGB

        /// <summary>
        /// Resets only the four components; the temp fields keep values from the last conversion.
        /// </summary>
        public void Clear()
        {
            this.c = 0;
            this.m = 0;
            this.y = 0;
            this.k = 0;
        }// Clear
    }// class CMYKVector
}
