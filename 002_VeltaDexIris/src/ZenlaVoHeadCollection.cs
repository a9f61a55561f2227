/*
 * Defines a print head entry stored in a .NET configuration file, and a keyed collection of such
 * entries. Each head is keyed by its integer address, which the configuration system uses to merge
 * and look up entries, while a second indexer finds heads by name without regard to case.
 * CalculatedVoltage and CurrentThermalCompensation are plain fields rather than configuration
 * properties, so they hold run-time values that are not written back to the file.
 */
using System;
using System.Configuration;
using System.Xml.Serialization;

namespace VeltaDex.Iris
{
	public sealed class ZenlaVoHeadElement : ConfigurationElement
	{
        public ZenlaVoHeadElement() {
        }
        public ZenlaVoHeadElement(int address) {
            this.Address = address;
        }
        /// <summary>
        /// IsKey makes the address the identity the collection uses; IsRequired makes an entry
        /// without an address fail to load.
        /// </summary>
        [ConfigurationProperty("address", IsRequired = true, IsKey = true)]
        public int Address {
            get { return (int)this["address"]; }
            set { this["address"] = value; }
        }
        /// <summary>
        /// These defaults apply when an attribute is absent: a head is active, sits in row 0 and
        /// has a fire voltage adjustment of 0.0.
        /// </summary>
        [ConfigurationProperty("active", DefaultValue = true)]
        public bool Active {
            get { return (bool)this["active"]; }
            set { this["active"] = value; }
        }
        [ConfigurationProperty("rowIndex", DefaultValue = 0)]
        public int RowIndex {
            get { return (int)this["rowIndex"]; }
            set { this["rowIndex"] = value; }
        }
        [ConfigurationProperty("headName")]
        public string Name {
            get { return (string)this["headName"]; }
            set { this["headName"] = value; }
        }
        [ConfigurationProperty("color")]
        public string Color {
            get { return (string)this["color"]; }
            set { this["color"] = value; }
        }
        [ConfigurationProperty("coupleNumber")]
        public string CoupleNumber {
            get { return (string)this["coupleNumber"]; }
            set { this["coupleNumber"] = value; }
        }
        [ConfigurationProperty("serialNumber")]
        public string SerialNumber {
            get { return (string)this["serialNumber"]; }
            set { this["serialNumber"] = value; }
        }
        [ConfigurationProperty("drivingVoltageAL")]
        public int DrivingVoltageAL {
            get { return (int)this["drivingVoltageAL"]; }
            set { this["drivingVoltageAL"] = value; }
        }
        [ConfigurationProperty("fireVoltage7Drop")]
        public double FireVoltage7Drop {
            get { return (double)this["fireVoltage7Drop"]; }
            set { this["fireVoltage7Drop"] = value; }
        }
        [ConfigurationProperty("fireVoltage2Drop")]
        public double FireVoltage2Drop {
            get { return (double)this["fireVoltage2Drop"]; }
            set { this["fireVoltage2Drop"] = value; }
        }
        [ConfigurationProperty("fireVoltage1Drop")]
        public double FireVoltage1Drop {
            get { return (double)this["fireVoltage1Drop"]; }
            set { this["fireVoltage1Drop"] = value; }
        }
        [ConfigurationProperty("fireVoltageAdjustment", DefaultValue = 0.0)]
        public double FireVoltageAdjustment {
            get { return (double)this["fireVoltageAdjustment"]; }
            set { this["fireVoltageAdjustment"] = value; }
        }
        /// <summary>
        /// Because these are fields rather than ConfigurationProperty entries, the configuration
        /// system ignores them; XmlIgnore also keeps XmlSerializer from writing them.
        /// </summary>
        [XmlIgnore]
        public double CalculatedVoltage;
        [XmlIgnore]
        public double CurrentThermalCompensation;
	}

	public sealed class ZenlaVoHeadElementCollection : ConfigurationElementCollection
	{
        public ZenlaVoHeadElementCollection() {
        }
        protected override ConfigurationElement CreateNewElement() {
            return new ZenlaVoHeadElement();
        }
        protected override
            object GetElementKey(ConfigurationElement persistElement) {
            return ((ZenlaVoHeadElement)persistElement).Address;
        }
        public override ConfigurationElementCollectionType CollectionType {
            // AddRemoveClearMap means the XML uses add, remove and clear elements, with entries
            // merged by their address key.
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }
        public ZenlaVoHeadElement this[int address] {
            get { return (ZenlaVoHeadElement)base.BaseGet((object)address); }
            // Replaces any head already stored at this address; the new element is then stored
            // under its own Address, which may differ from the index used.
            set {
                if (base.BaseGet((object)address) != null) {
                    Remove(address);
                }
                base.BaseAdd(value);
            }
        }
        public ZenlaVoHeadElement this[string headName] {
            // Scans linearly and compares lowercased names; returns null when no head matches.
            get {
                foreach (ZenlaVoHeadElement element in this) {
                    if (element.Name.ToLower() == headName.ToLower()) {
                        return element;
                    }
                }
                return null;
            }
            set {
                foreach (ZenlaVoHeadElement element in this) {
                    if (element.Name.ToLower() == headName.ToLower()) {
                        // Goes through the address indexer, which removes and then adds; the break
                        // ends the enumeration right after the collection changes.
                        this[element.Address] = value;
                        break;
                    }
                }
            }
        }
        public void Add(ZenlaVoHeadElement persistElement) {
            base.BaseAdd(persistElement);
        }
        public void Remove(ZenlaVoHeadElement persistElement) {
            // Elements not in the collection are ignored; otherwise the element is removed by its
            // address.
            if (base.BaseIndexOf(persistElement) >= 0) {
                base.BaseRemove(persistElement.Address);
            }
        }
        public void Remove(int address) {
            base.BaseRemove(address);
        }
        public void RemoveAt(int index) {
            base.BaseRemoveAt(index);
        }
        public void Clear() {
            base.BaseClear();
        }
        public int IndexOf(ZenlaVoHeadElement persistElement) {
            return BaseIndexOf(persistElement);
        }
	}
}
