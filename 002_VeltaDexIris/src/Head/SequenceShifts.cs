/*
 * Holds three integer shift values, A, B and C, serialized as XML attributes a, b and c, each
 * defaulting to zero.
 */
using System;
using System.ComponentModel;

namespace VeltaDex.Iris.Head
{
    [Serializable]
    public struct SequenceShifts
    {
        [DefaultValue(0)]
        [System.Xml.Serialization.XmlAttribute("a")]
        public int A;
        [System.Xml.Serialization.XmlAttribute("b")]
        [DefaultValue(0)]
        public int B;
        [DefaultValue(0)]
        [System.Xml.Serialization.XmlAttribute("c")]
        public int C;
    }
}
