/*
 * Holds the settings of one print mode as a plain data object that XmlSerializer reads and writes
 * through its public properties, each of which wraps a protected field. Properties with a
 * DefaultValue attribute are left out of the XML when they hold that value and are restored from
 * the field initializer when loading. So every DefaultValue must match the starting value of its
 * field. ToString returns the name, so a list of modes shows that name.
 */
namespace VeltaDex.Global
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.ComponentModel;

    [Serializable]
    public class PrintMode
    {
        /// <summary>
        /// Starts at 1 to agree with the DefaultValue(1) on HorizontalInterlace. A mode saved with
        /// interlace 1 has no HorizontalInterlace element, so loading it gets its value from this
        /// initializer.
        /// </summary>
        protected int horizontalInterlace = 1;
        protected PrintDirection direction;
        protected List<PrintPassControlBlock> controlBlockList;
        protected List<int> maskPhaseIndexList;
        protected int numPasses;
        protected int waveHeight;
        protected int waveFrequency;
        protected double imageVerticalDPI;
        protected string name;
        protected bool editable;
        protected bool whiteOnly;
        /// <summary>
        /// Starts at "None" to match DefaultValue("None") below; the serializer omits a value equal
        /// to its DefaultValue, so the two must agree or loading yields the wrong value.
        /// </summary>
        protected string waveType = "None";
        
        /// <summary>
        /// Both lists start empty, so code can add blocks or mask indexes to a new mode at once.
        /// They can still become null later if a setter assigns null.
        /// </summary>
        public PrintMode()
        {
            controlBlockList = new List<PrintPassControlBlock>();
            maskPhaseIndexList = new List<int>();
        }
        /// <summary>
        /// Returns the name as is, so an unnamed mode shows as null in lists and combo boxes.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
        [XmlElement("Name", typeof(string))]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        [XmlArray("ControlBlockList")]
        [XmlArrayItem(typeof(PrintPassControlBlock))]
        public List<PrintPassControlBlock> ControlBlockList
        {
            get { return controlBlockList; }
            set { controlBlockList = value; }
        }
        [XmlElement("Direction", typeof(PrintDirection))]
        public PrintDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }
        [XmlElement("NumberOfPasses", typeof(int))]
        public int NumberOfPasses
        {
            get { return numPasses; }
            set { numPasses = value; }
        }
        /// <summary>
        /// IsNullable = true makes a null list be written as an element marked nil instead of being
        /// left out.
        /// </summary>
        [XmlArray("MaskPhaseIndexList", IsNullable = true)]
        public List<int> MaskPhaseIndexList
        {
            get { return maskPhaseIndexList; }
            set { maskPhaseIndexList = value; }
        }
        [XmlElement("HorizontalInterlace", typeof(int))]
        [DefaultValue(1)]
        public int HorizontalInterlace
        {
            get { return horizontalInterlace; }
            set { horizontalInterlace = value; }
        }
        /// <summary>
        /// WaveHeight and WaveFrequency are left out of the XML when 0, which is also the value a
        /// missing element loads as.
        /// </summary>
        [DefaultValue(0)]
        [XmlElement("WaveHeight", typeof(int))]
        public int WaveHeight
        {
            get { return waveHeight; }
            set { waveHeight = value; }
        }
        [DefaultValue(0)]
        [XmlElement("WaveFrequency", typeof(int))]
        public int WaveFrequency
        {
            get { return waveFrequency; }
            set { waveFrequency = value; }
        }
        [DefaultValue("None")]
        [XmlElement("WaveType", typeof(string))]
        public string WaveType
        {
            get { return waveType; }
            set { waveType = value; }
        }
        /// <summary>
        /// Has no DefaultValue, so it is always written, including when it is 0.
        /// </summary>
        [XmlElement("ImageVerticalDPI", typeof(double))]
        public double ImageVerticalDPI
        {
            get { return imageVerticalDPI; }
            set { imageVerticalDPI = value; }
        }
        [XmlElement("Editable", typeof(bool))]
        public bool Editable
        {
            get { return editable; }
            set { editable = value; }
        }
        /// <summary>
        /// True for a mode that prints white ink only; left out of the XML when false.
        /// </summary>
        [DefaultValue(false)]
        [XmlElement("WhiteOnly", typeof(bool))]
        public bool WhiteOnly
        {
            get { return whiteOnly; }
            set { whiteOnly = value; }
        }
    }
}
