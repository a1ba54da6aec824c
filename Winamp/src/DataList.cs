/*
 * Defines the integer keys for plugin data values and builds two static catalogues from them. The
 * sources are values the plugin exposes, such as track text, volume, artwork, lists and
 * application state. The sinks are values it accepts, such as volume, balance, and playlists to
 * load or preview. The static constructor runs BuildDataSourceGroups and then BuildDataSinkGroups,
 * and each fills its own list of named DataGroup objects holding DataDescriptor entries. Each
 * descriptor pairs a DataID key with a name, a description and the CLR type of its value. The
 * preview sinks and preview sources are meant to be used together across parent and child menu
 * levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvriNo;
using System.Drawing;

namespace Winamp
{
    /// <summary>
    /// Sink keys sit at 0-11 and source keys at 100-125, except VOLUME (0), which both catalogues
    /// use. These are const, so their values are copied into calling assemblies at compile time,
    /// and renumbering one means rebuilding those callers.
    /// </summary>
    public class DataID
    {
        public const int VOLUME = 0;
        public const int PLAYLIST = 1; // File playlist
        public const int PLAYLIST_ITEM_SINK = 2;
        public const int MEDIA_LIB_PLAYLIST_SINK = 3;
        public const int PLAYLIST_AND_ITEM_SINK = 4;
        public const int PREVIEW_ML_PLAYLIST_SINK = 5;
        public const int PREVIEW_FILE_PLAYLIST_SINK = 6;
        public const int PREVIEW_ALBUMS_SINK = 7;
        public const int PREVIEW_ARTISTS_SINK = 8;
        public const int PREVIEW_GENRES_SINK = 9;
        public const int PREVIEW_COMPOSERS_SINK = 10;
        public const int BALANCE_SINK = 11;

        public const int TRACK_POS = 100;
        public const int TRACK_POS_PERCENT = 101;
        public const int TRACK_NAME = 102;
        public const int ARTIST_NAME = 103;
        public const int TRACK_ARTIST_NAME = 104;
        public const int PLAYLISTS = 105; // File playlist, selects the parent of the database playlist tree

        public const int PLAYLIST_ITEM_SOURCE = 106; // In play
        
        public const int VOLUME_TEXT = 107;
        public const int REMAINING_TRACK_TIME = 108;

        public const int ALBUM_MENU_SOURCE = 109;
        public const int ARTIST_MENU_SOURCE = 110;
        public const int ALBUM_ART_SOURCE = 111;
        public const int ALBUM_NAME_SOURCE = 112;
        public const int POSITION_IN_PLAYLIST_SOURCE = 113;
        public const int BIT_RATE_SOURCE = 114;

        public const int MEDIA_LIB_PLAYLIST_SOURCE = 115; // Selects the parent of the media library database playlist tree
        public const int PLAYLIST_PREVIEW_SOURCE = 116;

        public const int GENRE_MENU_SOURCE = 117;
        public const int COMPOSER_MENU_SOURCE = 118;

        /// <summary>
        /// IDs 119-123 back the Application source group: four booleans and the name string.
        /// </summary>
        public const int IS_APP_INSTALLED = 119;
        public const int IS_APP_OPEN = 120;
        public const int IS_APP_OPENING = 121;
        public const int IS_APP_CLOSING = 122;
        public const int APP_NAME = 123;

        public const int ARTIST_ALBUM_PREVIEW_SOURCE = 124;
        /// <summary>
        /// Balance has separate source and sink IDs (125 and 11), whereas volume uses 0 for both.
        /// </summary>
        public const int BALANCE_SOURCE = 125;
    }

    /// <summary>
    /// Keeps the source and sink catalogues in separate lists, each grouped by name.
    /// </summary>
    public class DataList
    {
        static List<DataGroup> dataSourceGroups;
        static List<DataGroup> dataSinkGroups;

        /// <summary>
        /// Returns the stored list itself, not a copy, so any change a caller makes is seen by
        /// every later caller.
        /// </summary>
        public static List<DataGroup> DataSourceGroups
        {
            get
            {
                return dataSourceGroups;
            }
        }

        /// <summary>
        /// Runs once, before the first static access. The two builders fill independent lists, so
        /// their order does not affect the result.
        /// </summary>
        static DataList()
        {
            BuildDataSourceGroups();
            BuildDataSinkGroups();
        }



        static void BuildDataSourceGroups()
        {
            dataSourceGroups = new List<DataGroup>();

            // track group 
            List<DataDescriptor> trackDescriptors = new List<DataDescriptor>();
            // TRACK_POS is typed string, not a number, because its description gives it the mm:ss
            // format; the percent form right after it is the Int32 one.
            trackDescriptors.Add(new DataDescriptor(DataID.TRACK_POS, "Winamp track position", "Text string that holds the position of the current track formatted as mm:ss", typeof(string)));
            trackDescriptors.Add(new DataDescriptor(DataID.TRACK_POS_PERCENT, "Winamp percent track position", "Integer value that holds the current Winamp track position as a percentage", typeof(Int32)));
            trackDescriptors.Add(new DataDescriptor(DataID.REMAINING_TRACK_TIME, "Winamp remaining track time", "Text string that holds the remaining track time for the currently playing track. Formatted as mm:ss.", typeof(string)));
            trackDescriptors.Add(new DataDescriptor(DataID.TRACK_NAME, "Winamp track name", "Text string that holds the name of the currently playing track", typeof(string)));
            trackDescriptors.Add(new DataDescriptor(DataID.ARTIST_NAME, "Winamp artist name", "Text string that holds the artist name for the currently playing track", typeof(string)));
            trackDescriptors.Add(new DataDescriptor(DataID.TRACK_ARTIST_NAME, "Winamp Track-Artist", "Text string that holds the current track and artist names together", typeof(string)));
            trackDescriptors.Add(new DataDescriptor(DataID.ALBUM_NAME_SOURCE, "Winamp album name", "Text string that holds the album name for the current track.", typeof(string))); 
            trackDescriptors.Add(new DataDescriptor(DataID.POSITION_IN_PLAYLIST_SOURCE, "Winamp track position in playlist", "Text string that holds the track position in the current playlist. i.e '5 of 12 in Rock'.", typeof(string)));             
            trackDescriptors.Add(new DataDescriptor(DataID.BIT_RATE_SOURCE, "Winamp track bit rate", "Text string that holds the bit rate of the current track.", typeof(string)));
            // This is the only descriptor typed System.Drawing.Image, and its description allows
            // for no artwork being available.
            trackDescriptors.Add(new DataDescriptor(DataID.ALBUM_ART_SOURCE, "Winamp album artwork", "Album artwork image for the current track if available.", typeof(System.Drawing.Image)));

            dataSourceGroups.Add(new DataGroup("Track", trackDescriptors));

            
            // playlist group 
            List<DataDescriptor> playlistDescriptors = new List<DataDescriptor>();
            // Every source in the playlist group is typed List<string>, a list of entries rather
            // than a single value.
            playlistDescriptors.Add(new DataDescriptor(DataID.PLAYLISTS, "Winamp File Playlist Source", "A list of available playlists in the folder specified on the Options tab of the Winamp plugin dialog.", typeof(List<string>)));
            playlistDescriptors.Add(new DataDescriptor(DataID.MEDIA_LIB_PLAYLIST_SOURCE, "Winamp Media Library Playlist Source", "A list of available playlists in Winamp's media library.", typeof(List<string>)));
            playlistDescriptors.Add(new DataDescriptor(DataID.PLAYLIST_ITEM_SOURCE, "Winamp Now Playing Source", "A list of items in the current playlist", typeof(List<string>)));
            playlistDescriptors.Add(new DataDescriptor(DataID.ALBUM_MENU_SOURCE, "Winamp Albums Source", "A list of albums in the Winamp media library", typeof(List<string>)));
            playlistDescriptors.Add(new DataDescriptor(DataID.ARTIST_MENU_SOURCE, "Winamp Artists Source", "A list of artists in the Winamp media library", typeof(List<string>)));
            playlistDescriptors.Add(new DataDescriptor(DataID.COMPOSER_MENU_SOURCE, "Winamp Composers Source", "A list of composers in the Winamp media library", typeof(List<string>)));
            playlistDescriptors.Add(new DataDescriptor(DataID.GENRE_MENU_SOURCE, "Winamp Genres Source", "A list of genres in the Winamp media library", typeof(List<string>)));
            // The two preview sources rely on a sink. Per their descriptions, the parent menu
            // binds to a preview sink (IDs 5-10), which builds the list this source then serves at
            // the child level.
            playlistDescriptors.Add(new DataDescriptor(DataID.PLAYLIST_PREVIEW_SOURCE, "Winamp Playlist Preview Source", "A list of items in the selected preview playlist. The parent menu databinding must bind to a playlist preview sink.", typeof(List<string>)));
            playlistDescriptors.Add(new DataDescriptor(DataID.ARTIST_ALBUM_PREVIEW_SOURCE, "Winamp Artist Album Preview Source", "A list of albums in the selected artist preview playlist. The parent menu databinding must bind to a artists playlist preview sink.", typeof(List<string>)));

            dataSourceGroups.Add(new DataGroup("Playlist", playlistDescriptors));

            // volume group 

            List<DataDescriptor> volumeDescriptors = new List<DataDescriptor>();
            // VOLUME is ID 0 here, the same value the sink catalogue uses for volume. Source and
            // sink are told apart by which catalogue holds them, not by ID.
            volumeDescriptors.Add(new DataDescriptor(DataID.VOLUME, "Winamp volume integer source", "Integer value that holds the Winamp volume. Range = 0-100.", typeof(Int32)));
            volumeDescriptors.Add(new DataDescriptor(DataID.VOLUME_TEXT, "Winamp volume text source", "Text string that holds Winamp's volume formatted as a percentage, i.e. 25%.", typeof(string)));
            // Balance shares the 0-100 range of volume but has its own source ID, 125.
            volumeDescriptors.Add(new DataDescriptor(DataID.BALANCE_SOURCE, "Winamp balance source", "Integer value that holds the Winamp sound balance. Range = 0-100.", typeof(Int32)));

            dataSourceGroups.Add(new DataGroup("Volume", volumeDescriptors));

            // application group
            List<DataDescriptor> applicationDescriptors = new List<DataDescriptor>();
            // All four state sources are bool; only APP_NAME in this group is a string.
            applicationDescriptors.Add(new DataDescriptor(DataID.IS_APP_INSTALLED, "Winamp application installed source", "Boolean set to true if Winamp is installed", typeof(bool)));
            applicationDescriptors.Add(new DataDescriptor(DataID.IS_APP_OPEN, "Winamp application open source", "Boolean set to true if Winamp is open", typeof(bool)));
            applicationDescriptors.Add(new DataDescriptor(DataID.IS_APP_OPENING, "Winamp application opening source", "Boolean set to true if Winamp is opening", typeof(bool)));
            applicationDescriptors.Add(new DataDescriptor(DataID.IS_APP_CLOSING, "Winamp application closing source", "Boolean set to true if Winamp is closing", typeof(bool)));
            // Its description fixes the value to 'Winamp'.
            applicationDescriptors.Add(new DataDescriptor(DataID.APP_NAME, "Winamp application name source", "String set to 'Winamp'", typeof(string)));

            dataSourceGroups.Add(new DataGroup("Application", applicationDescriptors));
        }




 
        /// <summary>
        /// Returns the stored sink list itself, not a copy, in the same way as DataSourceGroups.
        /// </summary>
        public static List<DataGroup> DataSinkGroups
        {
            get
            {
                return dataSinkGroups;
            }
        }

        static void BuildDataSinkGroups() 
        {
            dataSinkGroups = new List<DataGroup>();
                     
            // Declared here but not assigned until the playlist group. The volume group uses its
            // own volumeDescriptors.
            List<DataDescriptor> playlistDescriptors;
            


            // volume group
            List<DataDescriptor> volumeDescriptors =new List<DataDescriptor>();
            // Sinks are typed only Int32 or string. Volume and balance take a 0-100 integer, and
            // every playlist sink takes a string naming what to load or preview.
            volumeDescriptors.Add(new DataDescriptor(DataID.VOLUME, "Winamp Volume Sink", "Sets Winamp's volume. Range 0-100%", typeof(Int32)));
            volumeDescriptors.Add(new DataDescriptor(DataID.BALANCE_SINK, "Winamp Balance Sink", "Sets Winamp's sound balance. Range = 0-100%.", typeof(Int32)));
            dataSinkGroups.Add(new DataGroup("Volume", volumeDescriptors));
            // playlist group 
            playlistDescriptors = new List<DataDescriptor>();
            playlistDescriptors.Add(new DataDescriptor(DataID.PLAYLIST, "Winamp File Playlist Sink", "Loads a specified playlist file.", typeof(string)));
            playlistDescriptors.Add(new DataDescriptor(DataID.MEDIA_LIB_PLAYLIST_SINK, "Winamp Media Library Playlist Sink", "Loads a specified playlist from Winamp's Media Library.", typeof(string)));
            playlistDescriptors.Add(new DataDescriptor(DataID.PLAYLIST_ITEM_SINK, "Winamp Playlist Item Sink", "Loads a specified item in the current playlist", typeof(string)));
            // Each preview sink (IDs 5-10) pairs with the source its description names. The list
            // it builds is read back at a child menu level through 'Winamp Playlist Preview
            // Source', as the descriptions state.
            playlistDescriptors.Add(new DataDescriptor(DataID.PREVIEW_ML_PLAYLIST_SINK, "Winamp Media Lib Playlist Preview Sink", "Builds a list of items in a selected media library playlist ready to be previewed at a child menu level from 'Winamp Playlist Preview Source'. Use with 'Winamp Media Library Playlist Source'.", typeof(string)));
            playlistDescriptors.Add(new DataDescriptor(DataID.PREVIEW_FILE_PLAYLIST_SINK, "Winamp File Playlist Preview Sink", "Builds a list of items in a selected file playlist ready to be previewed at a child menu level from 'Winamp Playlist Preview Source'. Use with 'Winamp File Playlist Source'.", typeof(string)));
            playlistDescriptors.Add(new DataDescriptor(DataID.PREVIEW_ALBUMS_SINK, "Winamp Albums Preview Sink", "Builds a list of items in a selected album ready to be previewed at a child menu level from 'Winamp Playlist Preview Source'. Use with 'Winamp Albums Source'.", typeof(string)));
            playlistDescriptors.Add(new DataDescriptor(DataID.PREVIEW_ARTISTS_SINK, "Winamp Artists Preview Sink", "Builds a list of items for a selected artist ready to be previewed at a child menu level from 'Winamp Playlist Preview Source'. Use with 'Winamp Artists Source'.", typeof(string)));
            playlistDescriptors.Add(new DataDescriptor(DataID.PREVIEW_COMPOSERS_SINK, "Winamp Composers Preview Sink", "Builds a list of items for a selected composer ready to be previewed at a child menu level from 'Winamp Playlist Preview Source'. Use with 'Winamp Composers Source'.", typeof(string)));
            playlistDescriptors.Add(new DataDescriptor(DataID.PREVIEW_GENRES_SINK, "Winamp Genres Preview Sink", "Builds a list of items for a selected genre ready to be previewed at a child menu level from 'Winamp Playlist Preview Source'. Use with 'Winamp Genres Source'.", typeof(string)));
            // PLAYLIST_AND_ITEM_SINK (4) comes after the preview sinks. Its description says it
            // loads both a playlist and a track, used with the playlist preview source.
            playlistDescriptors.Add(new DataDescriptor(DataID.PLAYLIST_AND_ITEM_SINK, "Winamp Playlist and Item Sink", "Loads a selected playlist and track. Should be used with 'Winamp Playlist Preview Source'.", typeof(string)));
            dataSinkGroups.Add(new DataGroup("Playlist", playlistDescriptors));
        }

    } // DataList
}
