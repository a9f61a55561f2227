using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace VeltaDex.Global
{
    /// <summary>
    /// Because of DefaultValue(0), XmlSerializer leaves TopNozzle and BottomNozzle out of the XML
    /// when they are 0. A missing element reads back as 0, the struct default.
    /// </summary>
    [Serializable]
    public struct PrintPassControlBlock
    {
        public int PrePrintMediaAdvance;

        public int PrependedBlankLineCount;

        private int topNozzle;

        [XmlElement("TopNozzle")]
        [System.ComponentModel.DefaultValue(0)]
        public int TopNozzle
        {
            get
            {
                return topNozzle;
            }
            set
            {
                topNozzle = value;
            }
        }

        private int bottomNozzle;

        [XmlElement("BottomNozzle")]
        [System.ComponentModel.DefaultValue(0)]
        public int BottomNozzle
        {
            get
            {
                return bottomNozzle;
            }
            set
            {
                bottomNozzle = value;
            }
        }

        public int TopLine;

        public int BottomLine;

        public bool PrintReverseFlag;

        public int PostPrintImageAdvance;

        public int PostPrintMediaAdvance;

        public int NextControlBlockIndex;

        public int HorizontalInterlacePhase;
    }
}
