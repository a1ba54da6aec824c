/*
 * Defines the integer event IDs 1000 to 1002, which sit above every command ID.
 */
namespace iTunesPlugin.Events
{
    public class EventID
    {
        public const int PLAYBACK_STARTED = 1000;
        public const int PLAYBACK_PAUSED = 1001;
        public const int PLAYBACK_STOPPED = 1002;

        public EventID()
        { }
    }
}
