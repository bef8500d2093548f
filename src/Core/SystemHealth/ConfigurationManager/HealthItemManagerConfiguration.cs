/*
 * Builds the list of health item descriptors from the HealthItems configuration section. Each
 * HealthItem element gives an id, a name, a class, a support article URL and the name-value pairs
 * of its Property elements. The descriptors keep the document's order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using TrackIt.Core.Configuration;
using TrackIt.Core.SystemHealth.SystemHealthImpl;

namespace TrackIt.Core.SystemHealth.ConfigurationManager
{
    /// <summary>
    /// The health items of the configuration section "HealthItems": one HealthItem element each,
    /// with its Property elements.
    /// </summary>
    public sealed class HealthItemManagerConfiguration
    {
        public const string RootConfigurationSection = "HealthItems";

        private readonly List<HealthItemDescriptor> _healthItemDescriptors = new List<HealthItemDescriptor>();

        internal HealthItemManagerConfiguration(ConfigurationSection section)
        {
            foreach (XmlElement item in section.Element.GetElementsByTagName("HealthItem"))
            {
                HealthItemProperties properties = new HealthItemProperties();
                // This search covers all descendants of the item, so Property elements at any
                // depth below a HealthItem are collected for it.
                foreach (XmlElement property in item.GetElementsByTagName("Property"))
                {
                    properties.Add(property.GetAttribute("Name"), property.GetAttribute("Value"));
                }
                // A missing attribute reads as an empty string. For Id that makes Int32.Parse
                // throw FormatException, which fails the whole constructor.
                _healthItemDescriptors.Add(new HealthItemDescriptor(Int32.Parse(item.GetAttribute("Id")),
                                                                    item.GetAttribute("Name"),
                                                                    item.GetAttribute("Class"),
                                                                    item.GetAttribute("SupportArticleUrl"),
                                                                    properties));
            }
        }

        public List<HealthItemDescriptor> HealthItemDescriptors
        {
            // Returns the list itself, not a copy, so any change made by a caller is seen by every
            // later reader.
            get { return _healthItemDescriptors; }
        }
    }
}
