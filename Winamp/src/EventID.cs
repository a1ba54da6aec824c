/*
 * Supplies the integer IDs, 1000 to 1003, that EventList gives to the four playback events.
 */
using System;

namespace Winamp
{
    public class EventID
    {
        public EventID()
        {
        }

        public static Int32 PLAYBACK_STARTED = 1000;
        public static Int32 PLAYBACK_PAUSED = 1001;
        public static Int32 PLAYBACK_STOPPED = 1002;
        public static Int32 PLAYBACK_FINISHED = 1003;
    }
}
