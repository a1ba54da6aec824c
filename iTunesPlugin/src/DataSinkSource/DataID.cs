/*
 * Integer identifiers for the plugin's data sources and data sinks, kept together as constants.
 * Sources run contiguously from 0 to 26 and sinks from 100 to 112, so the range an ID falls in
 * shows which kind it is.
 */
namespace iTunesPlugin.DataSinkSource
{
    public class DataID
    {
        //
        // DataSources
        //
        /// <summary>
        /// Each value must stay unique and unchanged, since other code refers to these numbers. Add
        /// new sources below 100.
        /// </summary>
        public const int PLAYER_PLAYLIST_SOURCE = 0;
        public const int PLAYLIST_ITEMS_SOURCE = 1;
        public const int VOLUME_SOURCE = 2;
        public const int TRACK_POS_MMSS_SOURCE = 3;
        public const int TRACK_POS_PERCENT_SOURCE = 4;
        public const int TRACK_NAME_SOURCE = 5;
        public const int ARTIST_NAME_SOURCE = 6;
        public const int TRACK_ARTIST_NAME_SOURCE = 7;
        public const int ACTIVE_PLAYLIST_NAME_SOURCE = 8;
        public const int FILE_PLAYLIST_SOURCE = 9;
        /// <summary>
        /// VOLUME_TEXT, REMAINING_TRACK_TIME and the IS_APP_ and APP_NAME entries have no _SOURCE
        /// suffix, but they sit in the source range.
        /// </summary>
        public const int VOLUME_TEXT = 10;
        public const int REMAINING_TRACK_TIME = 11;
        public const int ALBUM_MENU_SOURCE = 12;
        public const int ARTIST_MENU_SOURCE = 13;
        public const int ALBUM_ART_SOURCE = 14;
        public const int ALBUM_NAME_SOURCE = 15;
        public const int POSITION_IN_PLAYLIST_SOURCE = 16;
        public const int BIT_RATE_SOURCE = 17;
        public const int PLAYLIST_PREVIEW_SOURCE = 18;
        public const int GENRE_MENU_SOURCE = 19;
        public const int COMPOSER_MENU_SOURCE = 20;
        public const int IS_APP_INSTALLED = 21;
        public const int IS_APP_OPEN = 22;
        public const int IS_APP_OPENING = 23;
        public const int IS_APP_CLOSING = 24;
        public const int APP_NAME = 25;
        /// <summary>
        /// Highest source ID in use; 27 is the next free value.
        /// </summary>
        public const int ARTIST_ALBUM_PREVIEW_SOURCE = 26;

        //
        // DataSinks
        //
        /// <summary>
        /// Add new sinks after 112. Renumbering would break any stored or external references to
        /// these IDs.
        /// </summary>
        public const int PLAYLIST_SINK = 100;
        public const int PLAYLIST_ITEMS_SINK = 101;
        public const int VOLUME_SINK = 102;
        public const int FILE_PLAYLIST_SINK = 103;
        public const int ALBUM_SINK = 104;
        public const int ARTIST_SINK = 105;
        public const int GENRE_SINK = 106;
        public const int PLAYLIST_AND_ITEM_SINK = 107;
        public const int PREVIEW_PLAYLIST_SINK = 108;
        public const int PREVIEW_ALBUMS_SINK = 109;
        public const int PREVIEW_ARTISTS_SINK = 110;
        public const int PREVIEW_GENRES_SINK = 111;
        /// <summary>
        /// Highest sink ID in use; 113 is the next free value.
        /// </summary>
        public const int PREVIEW_COMPOSERS_SINK = 112;

    }
}
