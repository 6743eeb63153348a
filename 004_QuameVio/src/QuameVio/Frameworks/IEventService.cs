/*
 * Service that loads events, reports them through a callback and an event, and looks them up by
 * type string, optionally keeping only those active for a client version and date.
 */
using System;
using UnityEngine;

namespace QuameVio.Frameworks
{
    /// <summary>
    /// Interface for event service
    /// </summary>
    public interface IEventService : QuameVio.ServerService.IService
    {
        event Action<IEvent[]> EventsLoadedEvent;

        void LoadEvents(Action<IEvent[]> callback);

        IEvent[] GetEvents();

        /// <summary>
        /// The generic lookups return results as a subtype T chosen by the caller.
        /// </summary>
        T GetEventByType<T>(string eventType) where T : IEvent;

        T[] GetEventsByType<T>(string eventType) where T : IEvent;

        T GetActiveEventByType<T>(string eventType, string clientVersion, DateTime currentDate) where T : IEvent;

        T[] GetActiveEventsByType<T>(string eventType, string clientVersion, DateTime currentDate) where T : IEvent;
    }
}
