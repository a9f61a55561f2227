using System;
using System.Configuration;

namespace VeltaDex.Iris {
    /// <summary>
    /// The HeadDefinitionConfigurationSection of headdefs.config: one add element per head under
    /// headProperties, keyed by head address.
    /// </summary>
    public sealed class IrisHeadDefinitionConfigurationSection : ConfigurationSection {
        public IrisHeadDefinitionConfigurationSection() {
        }
        [ConfigurationProperty("headProperties", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(ZenlaVoHeadElementCollection))]
        public ZenlaVoHeadElementCollection HeadProperties {
            get { return (ZenlaVoHeadElementCollection)this["headProperties"]; }
        }
    }
}
