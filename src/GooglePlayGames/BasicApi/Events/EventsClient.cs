using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.Events
{
    /// <summary>
    /// Starts at 1, so a zero value matches neither visibility.
    /// </summary>
    public enum EventVisibility
    {
        /// <summary>
        /// Hidden events are not shown in the UI, but their counters are being in fact incremented.
        /// Use hidden events for background tracking of player activity to be shown later.
        /// </summary>
        Hidden = 1,

        /// <summary>
        /// Revealed events are shown in the UI.
        /// </summary>
        Revealed = 2
    }

    /// <summary>
    /// Fetches are asynchronous and report through callbacks with a ResponseStatus. IncrementEvent
    /// returns nothing, so the caller gets no confirmation the steps were applied. The uint type
    /// rules out negative step counts.
    /// </summary>
    public interface IEventsClient
    {
        /// <summary>
        /// Asynchronously loads a filtered list of events.
        /// </summary>
        /// <param name="source">The source from which to load the event data.</param>
        /// <param name="callback">The callback method to invoke when the call completes.</param>
        void FetchAllEvents(DataSource source,
            Action<ResponseStatus, List<IEvent>> callback);

        /// <summary>
        /// Loads an individual event.
        /// </summary>
        /// <param name="source">The source from which to load the event data.</param>
        /// <param name="eventId">ID of the event to load.</param>
        /// <param name="callback">The callback method to invoke when the call completes.</param>
        void FetchEvent(DataSource source, string eventId,
            Action<ResponseStatus, IEvent> callback);

        /// <summary>
        /// Increments this event.
        /// </summary>
        /// <param name="eventId">ID of the event to increment.</param>
        /// <param name="stepsToIncrement">Number of steps to increment the event.</param>
        void IncrementEvent(string eventId, uint stepsToIncrement);
    }
}
