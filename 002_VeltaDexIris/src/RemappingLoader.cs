using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using VeltaDex.Global;

namespace VeltaDex.Iris {
    /// <summary>
    /// Reads print_remappings.xml (a fragment of RemappingEntry elements) and finds the entry for
    /// an image resolution and print quality. The constructor throws if the file is missing or
    /// malformed.
    /// </summary>
    public class RemappingLoader {
        private List<RemappingEntry> entries;

        public RemappingLoader(string file) {
            entries = XmlFileLoader.LoadFile<RemappingEntry>(file);
        }

        public int remappingEntriesCount {
            get { return entries.Count; }
        }

        /// <summary>
        /// The first entry for the resolution (rounded to 3 decimals, like the other resolution
        /// lookups) and quality index, or null when there is none.
        /// </summary>
        public RemappingEntry GetRemappingEntry(double hdpi, double vdpi, int qualityIndex) {
            return entries.Find(delegate(RemappingEntry entry) {
                return Math.Round(entry.HorizontalDPI, 3) == Math.Round(hdpi, 3)
                    && Math.Round(entry.VerticalDPI, 3) == Math.Round(vdpi, 3)
                    && entry.QualityIndex == qualityIndex;
            });
        }
    }

    /// <summary>
    /// How to print an image of one resolution at one quality: the print mode per direction and
    /// the values that replace the image's own. Overprints below 0, FireFrequency 0, Bpp below 1
    /// and HorizontalInterlace 0 mean "keep the image's value"; a missing mask means no mask.
    /// </summary>
    [Serializable]
    public class RemappingEntry {
        [XmlAttribute]
        public double HorizontalDPI;
        [XmlAttribute]
        public double VerticalDPI;
        [XmlAttribute]
        public int QualityIndex;

        public string UniPrintMode;
        public string BiPrintMode;
        public int Overprints = -1;
        public int FireFrequency;
        public int Bpp;
        public int HorizontalInterlace;
        public Mask UniMask;
        public Mask BiMask;
    }

    /// <summary>
    /// A print mask: a 1-bit VELVOVO image, named relative to the install folder, and optionally
    /// the line counts the mask phases roll by after each pass (used in turn, cycling).
    /// </summary>
    [Serializable]
    public class Mask {
        [XmlAttribute]
        public string MaskFile;
        [XmlArrayItem("Roll")]
        public List<int> MaskRollValues;
    }
}
