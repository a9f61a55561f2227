using System;
using System.Xml.Serialization;

namespace VeltaDex.Iris {
    /// <summary>
    /// One colour of a RemappingColorMap (a colorBlock element).
    /// </summary>
    [Serializable]
    public class ColorMapBlock {
        [XmlAttribute("color")]
        public string Color;
    }
}
