using System.Xml;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// A Parameter element of a configuration section.
    /// </summary>
    public sealed class ConfigurationParameter
    {
        private readonly XmlElement _element;

        internal ConfigurationParameter(XmlElement element)
        {
            _element = element;
        }

        /// <summary>
        /// The attribute of that name, or null.
        /// </summary>
        public XmlAttribute GetAttribute(string name)
        {
            return _element.GetAttributeNode(name);
        }
    }
}
