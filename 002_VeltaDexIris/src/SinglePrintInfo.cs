using System;
using System.Collections.Generic;
using VeltaDex.Global;
using VeltaDex.Image;

namespace VeltaDex.Iris {
    /// <summary>
    /// Everything print control needs for one print (one layer, one overprint). A struct: the GUI
    /// copies it per overprint and passes it as SinglePrintInfo?. Positions and sizes are in inches
    /// on the table, with the print origin already added.
    /// </summary>
    public struct SinglePrintInfo {
        #region Image
        public string ImagePath;
        public ImageLineSource ImageSource;
        public int BitsPerPixel;
        public double HorizontalDPI;
        public int HorizontalInterlace;
        public bool EvenOdd;
        public bool PrintBackwards;
        public int Overprints;
        public bool TestPrint;
        /// <summary>
        /// Per colour, the upscale table for remapped bit depths; null means identity tables.
        /// </summary>
        public Dictionary<string, byte[]> TranslationTable;
        /// <summary>
        /// The head rows (ZenlaVoHeadElement.RowIndex) that have a colour of this image.
        /// </summary>
        public List<int> RowIndicesUsed;
        #endregion

        #region Print settings
        public PrintMode PrintMode;
        public WaveformMap WaveformMap;
        public PrintAlignment PrintAlignment;
        public Mask Mask;
        public int PrePrintSpitCount;
        public int PrePrintSpitCountWhite;
        #endregion

        #region Lamps
        public BulbMode BulbMode;
        public PrintLampMode LampMode;
        public int LeftLampForwardPower;
        public int LeftLampReversePower;
        public int RightLampForwardPower;
        public int RightLampReversePower;
        #endregion

        #region Placement
        public double LeftEdge;
        public double TopEdge;
        public double PrintOriginX;
        public double PrintOriginY;
        public double MaxPrintX;
        public double MaxPrintY;
        public double MaxBottomEdge;
        public int HorizontalCopies;
        public int VerticalCopies;
        public double HorizontalCopyGap;
        public double VerticalCopyGap;
        #endregion

        #region Test print bounds
        public bool UsePrecalculatedBounds;
        public bool DoBoundsCheck;
        public double TestPrintWidth;
        public double TestPrintHeight;
        public double GlobalXStart;
        public double GlobalYStart;
        #endregion

        public void SetPrintOrigins(double originX, double originY) {
            PrintOriginX = originX;
            PrintOriginY = originY;
        }

        public void SetPrintMaximums(double maxX, double maxY) {
            MaxPrintX = maxX;
            MaxPrintY = maxY;
        }

        /// <summary>
        /// Places the image's top left corner at left/top from the print origin, so
        /// SetPrintOrigins must be called first. Unless inches is set, left and top are millimetres
        /// (the GUI reads its boxes in metric units).
        /// </summary>
        public void SetPositions(IrisVELVOVOFile3 layer, double left, double top, bool inches) {
            if (!inches) {
                left = MathUtils.MillimetersToInches(left);
                top = MathUtils.MillimetersToInches(top);
            }
            LeftEdge = PrintOriginX + left;
            TopEdge = PrintOriginY + top;
        }

        /// <summary>
        /// The gaps between copies; unless inches is set, the gaps are millimetres.
        /// </summary>
        public void SetCopyGaps(double horizontalGap, double verticalGap, bool inches) {
            if (!inches) {
                horizontalGap = MathUtils.MillimetersToInches(horizontalGap);
                verticalGap = MathUtils.MillimetersToInches(verticalGap);
            }
            HorizontalCopyGap = horizontalGap;
            VerticalCopyGap = verticalGap;
        }

        /// <summary>
        /// Takes the lamp mode and the lamp powers from the bulb mode.
        /// </summary>
        public void SetBulbMode(BulbMode mode, PrintLampMode lampMode) {
            BulbMode = mode;
            LampMode = lampMode;
            LeftLampForwardPower = mode.LeftBulb.ForwardHighPowerPercentage;
            LeftLampReversePower = mode.LeftBulb.ReverseHighPowerPercentage;
            RightLampForwardPower = mode.RightBulb.ForwardHighPowerPercentage;
            RightLampReversePower = mode.RightBulb.ReverseHighPowerPercentage;
        }
    }
}
