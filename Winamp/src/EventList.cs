/*
 * Builds one event group listing four playback events, each keyed by an EventID value, and exposes
 * it through EventGroups. The static constructor fills the list before any static member is first
 * used, and EventGroups returns that same list instance.
 */
using System.Collections.Generic;
using EvriNo;

namespace Winamp
{
    public class EventList
    {
        static List<EventGroup> eventGroups;
        public static List<EventGroup> EventGroups
        {
            get
            {
                return eventGroups;
            }
        }

        static EventList()
        {
            BuildEventGroups();
        }

        static void BuildEventGroups()
        {
            eventGroups = new List<EventGroup>();

            //***** Player Event Group
            List<EventDescriptor> descriptors = new List<EventDescriptor>();

            descriptors.Add(new EventDescriptor(EventID.PLAYBACK_STARTED, "Playback Started", "Triggered when playback starts"));
            descriptors.Add(new EventDescriptor(EventID.PLAYBACK_PAUSED, "Playback Paused", "Triggered when playback is paused"));
            descriptors.Add(new EventDescriptor(EventID.PLAYBACK_STOPPED, "Playback Stopped", "Triggered when playback is stopped"));
            descriptors.Add(new EventDescriptor(EventID.PLAYBACK_FINISHED, "Playback Finished", "Triggered when playback is finished, i.e. end of playlist"));

            // This single group is given an empty string as its name.
            eventGroups.Add(new EventGroup("", descriptors));
        }
    }
}
