using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VeltaDex.Iris {
    /// <summary>
    /// The print qualities offered for one image resolution (qualitydefs.xml, a fragment of
    /// QualitySet elements). Each mapping's Index is the quality index looked up in
    /// print_remappings.xml.
    /// </summary>
    [Serializable]
    public class QualitySet {
        [XmlAttribute]
        public double HorizontalDPI;
        [XmlAttribute]
        public double VerticalDPI;
        [XmlArray("Mappings"), XmlArrayItem("QualityMapping", typeof(QualityMapping))]
        public List<QualityMapping> Mappings = new List<QualityMapping>();

        /// <summary>
        /// Orders the mappings by pass count, fewest (fastest) first.
        /// </summary>
        public void Sort() {
            Mappings.Sort(delegate(QualityMapping a, QualityMapping b) { return a.Passes.CompareTo(b.Passes); });
        }

        /// <summary>
        /// The first set for the resolution, compared after rounding to 3 decimals like the other
        /// resolution lookups; null when none matches.
        /// </summary>
        public static QualitySet GetQualitySet(List<QualitySet> sets, double hdpi, double vdpi) {
            return sets.Find(delegate(QualitySet set) {
                return Math.Round(set.HorizontalDPI, 3) == Math.Round(hdpi, 3)
                    && Math.Round(set.VerticalDPI, 3) == Math.Round(vdpi, 3);
            });
        }
    }
}

namespace VeltaDex {
    /// <summary>
    /// One entry of the print quality combo box: a pass count and the quality index it stands for.
    /// </summary>
    [Serializable]
    public class QualityMapping {
        [XmlAttribute]
        public int Passes;
        [XmlAttribute]
        public int Index;
        [XmlAttribute]
        public string Text = "";

        public override string ToString() {
            return Text;
        }
    }
}
