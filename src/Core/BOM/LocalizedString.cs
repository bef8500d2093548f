/*
 * Turns a metadata id and an array of substitution texts into display text. The template for each
 * id comes from a String element of LocalizedStrings.xml in the application's base directory,
 * which is read once per process. ToString formats the substitutions into that template.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace TrackIt.Core.BOM
{
    /// <summary>
    /// A text of the localized strings file, LocalizedStrings.xml beside the running program: the
    /// template of its metadata id with the substitutions formatted in.
    /// </summary>
    [Serializable]
    public class LocalizedString
    {
        public const string FileName = "LocalizedStrings.xml";

        /// <summary>
        /// Filled on the first ToString of any instance and shared by the whole process. With
        /// Lazy's default mode, a failure while loading is cached and rethrown by every later
        /// ToString.
        /// </summary>
        private static readonly Lazy<Dictionary<int, string>> Templates = new Lazy<Dictionary<int, string>>(LoadTemplates);

        private readonly int _metadataId;
        private readonly string[] _substitutions;

        public LocalizedString(int metadataId, string[] substitutions)
        {
            _metadataId = metadataId;
            _substitutions = substitutions;
        }

        public override string ToString()
        {
            // The string array becomes the params object[] of String.Format, so a template "Item
            // {0} is {1}" with substitutions {"Disk", "low"} gives "Item Disk is low". An id that
            // is absent from the file throws KeyNotFoundException.
            return String.Format(Templates.Value[_metadataId], _substitutions);
        }

        private static Dictionary<int, string> LoadTemplates()
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName));
            Dictionary<int, string> templates = new Dictionary<int, string>();
            foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("String"))
            {
                // A repeated Id makes Add throw ArgumentException, and an Id that is not a number
                // makes Int32.Parse throw FormatException; either one fails the whole load.
                templates.Add(Int32.Parse(element.GetAttribute("Id")), element.InnerText);
            }
            return templates;
        }
    }
}
