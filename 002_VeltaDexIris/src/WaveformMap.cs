/*
 * Names the default waveform and per-head custom waveforms for one resolution and fire frequency,
 * shaped for XML serialization.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VeltaDex.Iris {
    /// <summary>
    /// This structure keeps WaveformMap information for head calibration waveform/pulse files
    /// </summary>
    [Serializable]
    public class WaveformMap {
        [XmlElement]
        public string DefaultWaveform = "";
        [XmlAttribute]
        public double HResolution;
        [XmlAttribute]
        public double VResolution;
        [XmlElement]
        public int FireFrequency;
        [XmlArray( "CustomWaveforms" ), XmlArrayItem( "CustomWaveform", typeof( CustomWaveformEntry ) )]
        public List<CustomWaveformEntry> CustomWaveforms = new List<CustomWaveformEntry>();

        public WaveformMap() {
        }

        /// <summary>
        /// Head names must match exactly, case included, and the first match wins. A null or empty
        /// list returns false and leaves entry as the caller passed it.
        /// </summary>
        public bool GetCustomWaveform( string headName, ref CustomWaveformEntry entry ) {
            if ( CustomWaveforms != null && CustomWaveforms.Count > 0 ) {
                foreach ( CustomWaveformEntry cwe in CustomWaveforms ) {
                    if ( cwe.HeadName == headName ) {
                        entry = cwe;
                        return ( true );
                    }
                }
            }
            return ( false );
        }

        /// <summary>
        /// Uses the same "H x V" format as the alignment class.
        /// </summary>
        public override string ToString() {
            return ( string.Format( "{0} x {1}", HResolution, VResolution ) );
        }
    }
}
