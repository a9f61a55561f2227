using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using VeltaDex.Head;

namespace VeltaDex.Iris {
    /// <summary>
    /// The ZenlaVoHeadAlignmentConfigurationSection of alignments.config: one add element per head
    /// under headAlignments, keyed by the same address as the head definition.
    /// </summary>
    public sealed class ZenlaVoHeadAlignmentConfigurationSection : ConfigurationSection {
        public ZenlaVoHeadAlignmentConfigurationSection() {
        }
        [ConfigurationProperty("headAlignments", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(ZenlaVoHeadAlignmentCollection))]
        public ZenlaVoHeadAlignmentCollection HeadAlignments {
            get { return (ZenlaVoHeadAlignmentCollection)this["headAlignments"]; }
        }
    }

    /// <summary>
    /// One head's mechanical alignment: its datum for forward and reverse printing and its angle.
    /// Name must match the headName of the head definition at the same address.
    /// </summary>
    public sealed class ZenlaVoHeadAlignment : ConfigurationElement {
        public ZenlaVoHeadAlignment() {
        }
        [ConfigurationProperty("address", IsRequired = true, IsKey = true)]
        public int Address {
            get { return (int)this["address"]; }
            set { this["address"] = value; }
        }
        [ConfigurationProperty("name")]
        public string Name {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }
        [ConfigurationProperty("angle", DefaultValue = 0.0)]
        public double Angle {
            get { return (double)this["angle"]; }
            set { this["angle"] = value; }
        }
        [ConfigurationProperty("reverseAngle", DefaultValue = 0.0)]
        public double ReverseAngle {
            get { return (double)this["reverseAngle"]; }
            set { this["reverseAngle"] = value; }
        }
        /// <summary>
        /// Each read returns a new DatumLocation, so callers that add offsets to it (InitCarriage
        /// adds 0.2 to the X values) never change the stored alignment.
        /// </summary>
        public DatumLocation ForwardHeadDatum {
            get { return ForwardDatumElement.ToDatumLocation(); }
        }
        public DatumLocation ReverseHeadDatum {
            get { return ReverseDatumElement.ToDatumLocation(); }
        }
        [ConfigurationProperty("forwardHeadDatum")]
        public ZenlaVoHeadDatumElement ForwardDatumElement {
            get { return (ZenlaVoHeadDatumElement)this["forwardHeadDatum"]; }
        }
        [ConfigurationProperty("reverseHeadDatum")]
        public ZenlaVoHeadDatumElement ReverseDatumElement {
            get { return (ZenlaVoHeadDatumElement)this["reverseHeadDatum"]; }
        }
    }

    /// <summary>
    /// A datum as stored in alignments.config, in inches.
    /// </summary>
    public sealed class ZenlaVoHeadDatumElement : ConfigurationElement {
        [ConfigurationProperty("xForward", DefaultValue = 0.0)]
        public double XForward {
            get { return (double)this["xForward"]; }
            set { this["xForward"] = value; }
        }
        [ConfigurationProperty("xReverse", DefaultValue = 0.0)]
        public double XReverse {
            get { return (double)this["xReverse"]; }
            set { this["xReverse"] = value; }
        }
        [ConfigurationProperty("yForward", DefaultValue = 0.0)]
        public double YForward {
            get { return (double)this["yForward"]; }
            set { this["yForward"] = value; }
        }
        [ConfigurationProperty("yReverse", DefaultValue = 0.0)]
        public double YReverse {
            get { return (double)this["yReverse"]; }
            set { this["yReverse"] = value; }
        }
        public DatumLocation ToDatumLocation() {
            DatumLocation datum = new DatumLocation();
            datum.XForward = XForward;
            datum.XReverse = XReverse;
            datum.YForward = YForward;
            datum.YReverse = YReverse;
            return datum;
        }
    }

    /// <summary>
    /// Head alignments keyed by head address. The indexer returns null for an address with no
    /// entry.
    /// </summary>
    public sealed class ZenlaVoHeadAlignmentCollection : ConfigurationElementCollection, IEnumerable<ZenlaVoHeadAlignment> {
        public ZenlaVoHeadAlignmentCollection() {
        }
        protected override ConfigurationElement CreateNewElement() {
            return new ZenlaVoHeadAlignment();
        }
        protected override object GetElementKey(ConfigurationElement element) {
            return ((ZenlaVoHeadAlignment)element).Address;
        }
        public override ConfigurationElementCollectionType CollectionType {
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }
        public ZenlaVoHeadAlignment this[int address] {
            get { return (ZenlaVoHeadAlignment)base.BaseGet(address); }
        }
        public new IEnumerator<ZenlaVoHeadAlignment> GetEnumerator() {
            IEnumerator e = base.GetEnumerator();
            while (e.MoveNext()) {
                yield return (ZenlaVoHeadAlignment)e.Current;
            }
        }
    }
}
