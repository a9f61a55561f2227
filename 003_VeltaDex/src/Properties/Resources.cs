using System.Drawing;

namespace VeltaDex.Properties
{
    /// <summary>
    /// Images the controls show. The art of the original resources is not in the sources, so the
    /// arrows are drawn here: a 14 x 16 black triangle on a transparent ground.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap leftArrow;
        private static Bitmap rightArrow;

        internal static Bitmap left
        {
            get
            {
                if (leftArrow == null)
                {
                    leftArrow = MakeArrow(false);
                }
                return leftArrow;
            }
        }

        internal static Bitmap right
        {
            get
            {
                if (rightArrow == null)
                {
                    rightArrow = MakeArrow(true);
                }
                return rightArrow;
            }
        }

        private static Bitmap MakeArrow(bool pointsRight)
        {
            Bitmap arrow = new Bitmap(14, 16);
            using (Graphics g = Graphics.FromImage(arrow))
            {
                g.Clear(Color.Transparent);
                Point[] points = pointsRight
                    ? new Point[] { new Point(4, 3), new Point(10, 8), new Point(4, 13) }
                    : new Point[] { new Point(10, 3), new Point(4, 8), new Point(10, 13) };
                g.FillPolygon(Brushes.Black, points);
            }
            return arrow;
        }
    }
}
