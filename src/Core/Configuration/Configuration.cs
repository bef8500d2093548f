/*
 * Reads TrackIt.config from the application's base directory into one static XmlDocument on first
 * use, and every Configuration instance shares it. It looks up Section elements by their Name
 * attribute. The product database's deployment values and a locator's section name are both
 * derived from those lookups. Because the document is cached, changes made to the file after the
 * first lookup are not seen until the process restarts.
 */
using System;
using System.IO;
using System.Xml;
using TrackIt.Deployment;
using TrackIt.Deployment.Common;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// The configuration component: reads the product configuration file, TrackIt.config, found
    /// beside the running program. The file is read once per process.
    /// </summary>
    public sealed class Configuration : IDisposable
    {
        public const string FileName = "TrackIt.config";

        private const string ProductDeploymentSectionName = "ProductDeployment";

        /// <summary>
        /// A missing or malformed file makes the first access throw, and Lazy's default mode
        /// rethrows that same exception on every later access.
        /// </summary>
        private static readonly Lazy<XmlDocument> Document = new Lazy<XmlDocument>(LoadDocument);

        private static string FilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName); }
        }

        private static XmlDocument LoadDocument()
        {
            XmlDocument document = new XmlDocument();
            document.Load(FilePath);
            return document;
        }

        public ConfigurationSection GetSection(string sectionName)
        {
            // GetElementsByTagName searches all descendants, so a Section at any depth counts.
            // When names repeat, the first match in document order wins, and the name comparison
            // is case-sensitive.
            foreach (XmlElement element in Document.Value.DocumentElement.GetElementsByTagName("Section"))
            {
                if (element.GetAttribute("Name") == sectionName)
                {
                    return new ConfigurationSection(element);
                }
            }
            throw new BaseException(ErrorCode.InvalidConfigurationValue, "No section " + sectionName + " in " + FilePath);
        }

        public DeploymentValues GetProductDeploymentValues()
        {
            ConfigurationSection section = this.GetSection(ProductDeploymentSectionName);
            // Enum.Parse is case-sensitive here, so DatabaseType must read exactly SqlServer or
            // Oracle; any other text throws ArgumentException.
            return new DeploymentValues((TargetDBMS)Enum.Parse(typeof(TargetDBMS), section.GetParameterValue("DatabaseType")),
                                        section.GetParameterValue("ProviderInvariantName"),
                                        section.GetParameterValue("ConnectionString"));
        }

        public InstanceInformation GetInstanceInformation()
        {
            // The arguments are, in order: instance id, component name, component type, URI (here
            // the file path), host, port, registration name, class, instance type and assembly
            // version. The configuration always reports itself as a Local instance.
            return new InstanceInformation("N/A",
                                           "Configuration",
                                           "Service",
                                           FilePath,
                                           Environment.MachineName,
                                           "N/A",
                                           "N/A",
                                           this.GetType().FullName,
                                           ComponentInstanceType.Local.ToString(),
                                           SystemUtility.GetAssemblyVersionAsString(this));
        }

        /// <summary>
        /// Records that the locator points at the named section.
        /// </summary>
        public void SetSection(ConfigurationLocator locator, string sectionName)
        {
            // GetSection throws when the section is absent, so the locator is changed only for a
            // section that exists.
            locator.SectionName = this.GetSection(sectionName).Name;
        }

        /// <summary>
        /// Nothing is released here; the cached document is static and survives disposal.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
