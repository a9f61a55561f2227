/*
 * Holds the settings for one print pass as public fields and two properties, mapped for
 * XmlSerializer. The struct has no logic, so each value's meaning lies with the code that reads
 * it.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace VeltaDex.Global
{
    [Serializable]
    public struct PrintPassControlBlock
    {
        public int PrePrintMediaAdvance;

        /// <summary>
        /// This is written under the element name PrependedBlankLineCount, not the field name, so
        /// XML that uses that name fills the Full field.
        /// </summary>
        [XmlElement("PrependedBlankLineCount")]
        public int PrependedBlankLineCountFull;
        /// <summary>
        /// DefaultValue(0) makes XmlSerializer leave the element out when the value is 0. When the
        /// element is missing on reading, the field stays 0, which gives the same value back.
        /// </summary>
        [XmlElement("PrependedBlankLineCountHalf")]
        [DefaultValue(0)]
        public int PrependedBlankLineCountHalf;

        [XmlElement("TopNozzleA")]
        [DefaultValue(0)]
        public Int32 TopNozzleA;
        [XmlElement("BottomNozzleA")]
        [DefaultValue(0)]
        public Int32 BottomNozzleA;

        [XmlElement("TopNozzleB")]
        [DefaultValue(0)]
        public Int32 TopNozzleB;
        [XmlElement("BottomNozzleB")]
        [DefaultValue(0)]
        public Int32 BottomNozzleB;

        [XmlElement("WaitForGantryMotionComplete")]
        [DefaultValue(false)]
        public bool WaitForGantryMotionComplete;

        /// <summary>
        /// XmlSerializer ignores private fields, so this value is saved and loaded only through the
        /// TopNozzle property.
        /// </summary>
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

        /// <summary>
        /// Private backing field, so it is serialized only through the BottomNozzle property.
        /// </summary>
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

        /// <summary>
        /// Fields without DefaultValue, like this one, are always written, even when their value is
        /// 0.
        /// </summary>
        public int TopLine;

        public int BottomLine;
        /// <summary>
        /// Unlike TopLine and BottomLine, the B line fields are left out of the XML when they are
        /// 0.
        /// </summary>
        [DefaultValue(0)]
        public int TopLineB;
        [DefaultValue(0)]
        public int BottomLineB;

        public bool PrintReverseFlag;

        public int PostPrintImageAdvance;

        public int PostPrintMediaAdvance;

        public int NextControlBlockIndex;

        public int HorizontalInterlacePhase;
    }
}
