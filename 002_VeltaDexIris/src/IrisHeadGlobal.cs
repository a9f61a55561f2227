using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace VeltaDex.Iris
{
    /// <summary>
    /// These are XML-serialized settings, so renaming a field or attribute changes the stored
    /// format and breaks reading existing files.
    /// </summary>
    [Serializable]
    public struct ColorAdjustment
    {
        [XmlAttribute]
        public string ColorName;

        /// <summary>
        /// There are separate forward and reverse values because alignment differs by print
        /// direction.
        /// </summary>
        public double HalfheadAlignmentAdjustment;
        public double ColorToColorAdjustment;

        public double HalfheadAlignmentAdjustmentReverse;
        public double ColorToColorAdjustmentReverse;
    }


    [Serializable]
    public struct PrintPassControlBlock
    {
        public int PrePrintMediaAdvance;
        /// <summary>
        /// The element name stays "PrependedBlankLineCount" even though the field is named ...Full,
        /// so existing XML still binds to it.
        /// </summary>
        [XmlElement("PrependedBlankLineCount")]
        public int PrependedBlankLineCountFull;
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
        /// TopLine and BottomLine have no DefaultValue, so they are always written out; the B
        /// variants are left out when they are 0.
        /// </summary>
        public int TopLine;
        public int BottomLine;
        [DefaultValue(0)]
        public int TopLineB;
        [DefaultValue(0)]
        public int BottomLineB;

        public bool PrintReverseFlag;
        public int PostPrintImageAdvance;
        public int PostPrintMediaAdvance;
        /// <summary>
        /// Links to another pass block by index, so reordering the stored blocks changes which pass
        /// follows which.
        /// </summary>
        public int NextControlBlockIndex;
        public int HorizontalInterlacePhase;
    }

    [Serializable]
    public struct CustomWaveformEntry
    {
        [XmlAttribute("headName")]
        public string HeadName;
        [XmlAttribute("customWaveform")]
        public string CustomWaveform;
    }

    [Serializable]
    public struct HeadWaveformAdjustments
    {
        [XmlAttribute]
        public string HeadName;
        public double VoltageAdjustment;
    }

    /// <summary>
    /// Not marked Serializable, unlike the structs around it; it holds runtime timing and idle
    /// state.
    /// </summary>
    public struct IrisHeadControlBlock
    {
        public string Name;
        public int Color;
        public int FillPumpNumber;
        public int FillValve;
        public int EmptyValve;
        public DateTime StopEmptyTime;
        public DateTime StopFillTime;
        public DateTime StopRecirculationTime;
        public bool IsIdle;
    }
}
