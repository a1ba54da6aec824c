/*
 * Publishes the three playback event descriptors, IDs 1000 to 1002 from EventID, and wraps them in
 * a single group named Playback. Both lists are static fields set by initializers, so no instance
 * is needed. The group list refers to the event list field instead of declaring the descriptors
 * again.
 */
using System.Collections.Generic;
using EvriNo;

namespace iTunesPlugin.Events
{
    public class EventList
    {
        public EventList()
        {}

        public static List<EventDescriptor> iTunesEventList = new List<EventDescriptor>(){
            new EventDescriptor()
            {
                ID = EventID.PLAYBACK_STARTED,
                Name = "Playback started",
                Description = "Triggered when iTunes playback starts"
            },
            new EventDescriptor()
            {
                ID = EventID.PLAYBACK_PAUSED,
                Name = "Playback paused",
                Description = "Triggered when iTunes playback is paused"
            },
            new EventDescriptor()
            {
                ID = EventID.PLAYBACK_STOPPED,
                Name = "Playback stopped",
                Description = "Triggered when iTunes playback is stopped"
            }
        };

        /// <summary>
        /// Static field initializers run in textual order, so iTunesEventList must stay declared
        /// above this field. If it were moved below, it would still be null when Events is
        /// assigned.
        /// </summary>
        public static List<EventGroup> EventGroupList = new List<EventGroup>(){
            new EventGroup()
            {
                GroupName = "Playback",
                Events = iTunesEventList
            }
        };
    }
}
