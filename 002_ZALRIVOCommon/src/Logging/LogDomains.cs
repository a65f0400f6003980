/*
 * Process-wide registry of log domains keyed by Guid, holding each domain's name plus a separate
 * set of enabled ids that the Logger overloads taking a domain id consult before logging. Every
 * member locks on the name dictionary, so registrations and enable or disable calls from different
 * threads are serialized.
 */
namespace ZALRIVO.Common.Logging
{
    using System;
    using System.Collections.Generic;

    public static class LogDomains
    {
        private static readonly Dictionary<Guid, string> namesByIds = new Dictionary<Guid, string>();
        private static readonly HashSet<Guid> enabledIds = new HashSet<Guid>();

        public static void Register(Guid domainId, string name, bool enabled = false)
        {
            lock (namesByIds)
            {
                // Dictionary.Add throws ArgumentException when the id is already registered, so
                // each id can be registered once.
                namesByIds.Add(domainId, name);
                if (enabled)
                    enabledIds.Add(domainId);
            }
        }

        public static IEnumerable<Guid> EnumerateIds()
        {
            // As an iterator, this takes the lock only when enumeration starts and holds it until
            // enumeration ends or the enumerator is disposed, blocking other threads meanwhile.
            lock (namesByIds)
            {
                foreach (Guid domainId in namesByIds.Keys)
                {
                    yield return domainId;
                }
            }
        }

        public static bool GetName(Guid domainId, out string name)
        {
            lock (namesByIds)
            {
                return namesByIds.TryGetValue(domainId, out name);
            }
        }

        public static bool IsEnabled(Guid domainId)
        {
            // Guid.Empty is always enabled without a lookup.
            if (domainId == Guid.Empty)
                return true;
            lock (namesByIds)
            {
                return enabledIds.Contains(domainId);
            }
        }

        public static bool Enable(Guid domainId)
        {
            lock (namesByIds)
            {
                // The id need not be registered; returns false when it was already enabled.
                return enabledIds.Add(domainId);
            }
        }

        public static bool Disable(Guid domainId)
        {
            lock (namesByIds)
            {
                return enabledIds.Remove(domainId);
            }
        }
    }
}
