using System.Xml;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// A Section element of the configuration file; its Parameter elements are found by name.
    /// </summary>
    public sealed class ConfigurationSection
    {
        private readonly XmlElement _element;

        internal ConfigurationSection(XmlElement element)
        {
            _element = element;
        }

        public string Name
        {
            get { return _element.GetAttribute("Name"); }
        }

        public XmlElement Element
        {
            get { return _element; }
        }

        /// <summary>
        /// The Parameter element of that name, or null.
        /// </summary>
        public ConfigurationParameter GetParameter(string name)
        {
            foreach (XmlElement parameter in _element.GetElementsByTagName("Parameter"))
            {
                if (parameter.GetAttribute("Name") == name)
                {
                    return new ConfigurationParameter(parameter);
                }
            }
            return null;
        }

        /// <summary>
        /// The Value attribute of the named parameter, or null where either is missing.
        /// </summary>
        public string GetParameterValue(string name)
        {
            ConfigurationParameter parameter = this.GetParameter(name);
            XmlAttribute value = (parameter == null) ? null : parameter.GetAttribute("Value");
            return (value == null) ? null : value.Value;
        }
    }
}
