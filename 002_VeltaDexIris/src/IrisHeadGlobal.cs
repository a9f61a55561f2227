/*
 * Defines plain data structs for head settings: per-color alignment adjustments, per-head custom
 * waveform names and voltage adjustments, and a runtime control block for a head. The first three
 * are marked Serializable for XML use, but the control block is not.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace VeltaDex.Iris
{
    [Serializable]
    public struct ColorAdjustment
    {
        /// <summary>
        /// ColorName is written as an XML attribute, while the four adjustments become child
        /// elements holding separate forward and reverse values.
        /// </summary>
        [XmlAttribute]
        public string ColorName;

        public double HalfheadAlignmentAdjustment;
        public double ColorToColorAdjustment;

        public double HalfheadAlignmentAdjustmentReverse;
        public double ColorToColorAdjustmentReverse;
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
