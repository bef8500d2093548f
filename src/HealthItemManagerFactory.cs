/*
 * Builds a fresh list of health item managers from the configured descriptors, keeping their
 * configuration order.
 */
using System;
using System.Collections.Generic;
using TrackIt.Core.Credential;

namespace TrackIt.Core.SystemHealth.SystemHealthImpl
{
    public static class HealthItemManagerFactory
    {
        /// <summary>
        /// One manager per configured health item, created from its class name.
        /// </summary>
        public static List<HealthItemManager> GetAll(SecurityCredentials credentials)
        {
            List<HealthItemManager> managers = new List<HealthItemManager>();
            foreach (HealthItemDescriptor descriptor in SystemHealth.ConfigurationManager.HealthItemManagerConfiguration.HealthItemDescriptors)
            {
                // Each named class must have a constructor taking the descriptor. A name that does
                // not resolve throws, so one bad entry fails the whole call.
                managers.Add((HealthItemManager)Activator.CreateInstance(Type.GetType(descriptor.ClassName, true), descriptor));
            }
            return managers;
        }
    }
}
