namespace iTunesPlugin.Commands
{
    /// <summary>
    /// Numeric command IDs shared by the descriptor lists and whatever handles incoming commands.
    /// Values are what the host stores, so changing one breaks saved bindings that refer to it.
    /// </summary>
    public class CommandID
    {
        // Playback commands
        /// <summary>
        /// Playback IDs occupy 0 to 9. PLAY and PAUSE take 8 and 9 rather than sitting next to
        /// PLAY_PAUSE.
        /// </summary>
        public const int PLAY_PAUSE = 0;
        public const int STOP = 1;
        public const int NEXT_TRACK = 2;
        public const int PREVIOUS_TRACK = 3;
        public const int FWD_10S = 4;
        public const int BACK_10S = 5;
        public const int TOGGLE_REPEAT = 6;
        public const int TOGGLE_SHUFFLE = 7;
        public const int PLAY = 8;
        public const int PAUSE = 9;

        /// <summary>
        /// Playlist IDs start at 100.
        /// </summary>
        public const int LOAD_PLAYLIST = 100;
        public const int NEXT_PLAYLIST = 101;
        public const int PREVIOUS_PLAYLIST = 102;

        // Volume commands
        /// <summary>
        /// Volume IDs start at 200.
        /// </summary>
        public const int VOLUME_UP = 200;
        public const int VOLUME_DOWN = 201;
        public const int MUTE = 202;
        public const int PRESET_VOLUME = 203;

        // Window commands
        /// <summary>
        /// Window IDs start at 301; 304 is left unused between FULL_SCREEN_ON_OFF and CLOSE_ITUNES.
        /// </summary>
        public const int WINDOW_MIN_RESTORE = 301;
        public const int WINDOW_MAX_RESTORE = 302;
        public const int FULL_SCREEN_ON_OFF = 303;
        public const int CLOSE_ITUNES = 305;
        public const int OPEN_ITUNES = 306;

        public CommandID()
        { }
    }
}
