/*
 * Event loaded from raw text, with an id and type, an optional time window, version limits and
 * lists, and resource dependencies.
 */
using System;

namespace QuameVio.Frameworks
{
    /// <summary>
    /// Interface for events loaded by the event service.
    /// </summary>
    public interface IEvent
    {
        string id { get; }
        string eventType { get; }
        string rawText { get; }
        bool isTimedEvent { get; }
        DateTime startDate { get; }
        DateTime endDate { get; }
        bool isVersioned { get; }
        /// <summary>
        /// Version limits are strings, so how they are compared is up to the implementer.
        /// </summary>
        string minimumVersionRequired { get; }
        string maximumVersion { get; }
        string[] blackListedVersions { get; }
        string[] whiteListedVersions { get; }
        string[] resourceDependencies { get; }

        void Load(string rawText);
    }
}
