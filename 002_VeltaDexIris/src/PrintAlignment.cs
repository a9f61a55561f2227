/*
 * Holds print alignment settings for one resolution, shaped for XML serialization: per-head and
 * per-color adjustment lists, the horizontal and vertical resolution, and a left-right adjustment.
 * Each lookup scans its list and matches names without regard to case.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace VeltaDex.Iris {
    /// <summary>
    /// This structure keeps print alignment adjustments for heads and colors.
    /// If new parameters are added, the copy constructor should be updated as well
    /// </summary>
    [Serializable]
    public class PrintAlignment {
        [XmlArray, XmlArrayItem(typeof(HeadWaveformAdjustments))]
        public List<HeadWaveformAdjustments> HeadAdjustments;
        [XmlArray, XmlArrayItem(typeof(ColorAdjustment))]
        public List<ColorAdjustment> ColorAdjustments;
        [XmlAttribute]
        public double HResolution;
        [XmlAttribute]
        public double VResolution;
        [XmlElement]
        public double LeftRightAdjustment;

        /// <summary>
        /// Both lists start empty, so the lookups work on a new instance without a null check.
        /// </summary>
        public PrintAlignment() {
            HeadAdjustments = new List<HeadWaveformAdjustments>();
            ColorAdjustments = new List<ColorAdjustment>();
        }

        /// <summary>
        /// Chains to the default constructor, then swaps in new lists that hold the same entries,
        /// so adding or removing entries on the copy leaves the source's lists unchanged; a null
        /// list in the source makes the List constructor throw.
        /// </summary>
        public PrintAlignment( PrintAlignment copy ) : this() {
            HResolution = copy.HResolution;
            VResolution = copy.VResolution;
            LeftRightAdjustment = copy.LeftRightAdjustment;
            HeadAdjustments = new List<HeadWaveformAdjustments>( copy.HeadAdjustments );
            ColorAdjustments = new List<ColorAdjustment>( copy.ColorAdjustments );
        }

        /// <summary>
        /// Both names are lowercased, so "Cyan" matches "cyan"; the first match wins, and on false
        /// retAdjustment keeps what the caller passed in.
        /// </summary>
        public bool GetHeadAdjustments( string headName, ref HeadWaveformAdjustments retAdjustment ) {
            foreach ( HeadWaveformAdjustments adj in HeadAdjustments ) {
                if ( adj.HeadName.ToLower() == headName.ToLower() ) {
                    retAdjustment = adj;
                    return ( true );
                }
            }
            return ( false );
        }

        public bool GetColorAdjustments( string colorName, ref ColorAdjustment retAdjustment ) {
            foreach ( ColorAdjustment adj in ColorAdjustments ) {
                if ( adj.ColorName.ToLower() == colorName.ToLower() ) {
                    retAdjustment = adj;
                    return ( true );
                }
            }
            return ( false );
        }

        /// <summary>
        /// For example, 720 and 360 give "720 x 360".
        /// </summary>
        public override string ToString() {
            return ( string.Format( "{0} x {1}", HResolution, VResolution ) );
        }
    }
}
