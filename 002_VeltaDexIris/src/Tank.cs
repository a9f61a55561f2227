using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Schema;

namespace VeltaDex.Iris
{
    [XmlRoot("tankGroup")]
    public class TankGroup
    {
        #region Private Fields

        /// <summary>
        /// TankDefinition entries are written directly as repeated tank elements, without a
        /// wrapping list element.
        /// </summary>
        [XmlIgnore()]
        private List<TankDefinition> tankDefs = new List<TankDefinition>();

        #endregion

        #region Public XmlElement

        [XmlElement("tank")]
        public List<TankDefinition> Tanks
        {
            get { return tankDefs; }
            set { tankDefs = value; }
        }

        [XmlAttribute("name")]
        public String Name;

        [XmlAttribute("purgeGroup")]
        public Int32 PurgeGroup;

        #endregion
    }

    [XmlRoot("tank")]
    public class TankDefinition
    {
        [XmlAttribute("name")]
        public String Name;

        [XmlAttribute("inkFloat")]
        public Int32 InkFloatNumber;

        [XmlAttribute("tempThermistor")]
        public Int32 TemperatureThermistorNumber;

        [XmlAttribute("fillPump")]
        public Int32 FillPump;

        /// <summary>
        /// DefaultValue affects only serialization: when the value is -1, the attribute is left out
        /// of the XML. It does not set the field, which therefore starts at -1, so a missing
        /// attribute reads back as -1.
        /// </summary>
        [XmlAttribute("recircValve")]
        [DefaultValue(-1)]
        public Int32 RecircValve = -1;
    }
}
