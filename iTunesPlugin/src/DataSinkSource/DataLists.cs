/*
 * Describes every data sink the plugin accepts and every data source it publishes as lists of
 * DataDescriptor records, grouped by area: volume and playlist sinks, then track, playlist, volume
 * and application sources. Each record pairs a DataID constant with a display name, a user-facing
 * description and the CLR type of the value it carries, which is int, string, bool, List<string>
 * or System.Drawing.Image. All lists are public static fields built by collection initializers, so
 * no call order is needed and every reader gets the same list objects. The preview sinks and
 * sources refer to each other in their descriptions: a parent menu binds to a preview sink, and
 * the child menu reads the resulting list from the preview source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvriNo;

namespace iTunesPlugin.DataSinkSource
{
    /// <summary>
    /// Static catalogue of data sinks the plugin accepts and data sources it publishes. Sink and
    /// source IDs are the DataID constants the handlers match, so each value must stay unique
    /// within its kind and stable across releases.
    /// </summary>
    public class DataLists
    {
        /// <summary>
        /// Does nothing. Every list is static, so no instance is needed to read them, and creating
        /// one neither rebuilds nor copies the lists.
        /// </summary>
        public DataLists()
        {
        }

        /// <summary>
        /// Volume sink takes a percentage, 0 to 100.
        /// </summary>
        public static List<DataDescriptor> VolumeDataSinks = new List<DataDescriptor>(){
            new DataDescriptor()
            {
                // This is the only entry in the list. Its DataType of int means the host sends
                // whole numbers, so a level such as 37.5 cannot be expressed. VOLUME_SOURCE in
                // VolumeDataSources reports on the same 0 to 100 int scale, so a value read from
                // that source fits this sink without conversion.
                ID = DataID.VOLUME_SINK,
                Name = "iTunes Volume Sink",
                Description = "Sets the iTunes volume. Range 0 - 100%",
                DataType = typeof(int)
            }
        };

        /// <summary>
        /// Sinks use IDs in the 100 range, keeping them apart from the source IDs below 100.
        /// </summary>
        public static List<DataDescriptor> PlaylistDataSinks = new List<DataDescriptor>(){
            new DataDescriptor()
            {
                // Playlist sink takes a playlist name as produced by the playlists source, ID 0.
                ID = DataID.PLAYLIST_SINK,
                Name = "iTunes Playlist Sink",
                Description = "Opens a specified iTunes playlist. Use with the iTunes playlist source.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.PLAYLIST_ITEMS_SINK,
                Name = "iTunes Playlist Items sink",
                Description = "Sets an item in the current playlist. Use with the iTunes playlist items source.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.ALBUM_SINK,
                Name = "iTunes Album Sink",
                Description = "Plays all tracks in the iTunes library for the specified album.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.PREVIEW_PLAYLIST_SINK,
                Name = "iTunes Playlist Preview Sink",
                Description = "Builds a list of items in a selected playlist ready to be previewed at a child menu level from 'iTunes Playlist Preview Source'. Use with 'iTunes Playlist Source'.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.PREVIEW_ALBUMS_SINK,
                Name = "iTunes Album Preview Sink",
                Description = "Builds a list of items in a selected album ready to be previewed at a child menu level from 'iTunes Playlist Preview Source'. Use with 'iTunes Albums Source'.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.PREVIEW_ARTISTS_SINK,
                Name = "iTunes Artist Preview Sink",
                Description = "Builds a list of items for a selected artist ready to be previewed at a child menu level from 'iTunes Playlist Preview Source'. Use with 'iTunes Artists Source'.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.PREVIEW_COMPOSERS_SINK,
                Name = "iTunes Composer Preview Sink",
                Description = "Builds a list of items for a selected composer ready to be previewed at a child menu level from 'iTunes Playlist Preview Source'. Use with 'iTunes Composers Source'.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.PREVIEW_GENRES_SINK,
                Name = "iTunes Genre Preview Sink",
                Description = "Builds a list of items for a selected genre ready to be previewed at a child menu level from 'iTunes Playlist Preview Source'. Use with 'iTunes Genres Source'.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.PLAYLIST_AND_ITEM_SINK,
                Name = "iTunes Playlist and Item Sink",
                Description = "Loads a selected playlist and track. Should be used with 'iTunes Playlist Preview Source'.",
                DataType = typeof(string)
            }
        };

        /// <summary>
        /// Sources published for the current track. IDs are not contiguous; they interleave with
        /// the playlist, volume and application source IDs.
        /// </summary>
        public static List<DataDescriptor> TrackDataSources = new List<DataDescriptor>(){
            new DataDescriptor()
            {
                // Position as mm:ss text, for example 125 seconds shows as 2:05. The percent
                // source beside it gives the same position as 0 to 100.
                ID = DataID.TRACK_POS_MMSS_SOURCE,
                Name = "iTunes track position (mm:ss)",
                Description = "Text string that holds the position of the current track formatted as mm:ss",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.TRACK_POS_PERCENT_SOURCE,
                Name = "iTunes track position (percent)",
                Description = "Integer value that holds the percentage track position. Range = 0-100.",
                DataType = typeof(int)
            },
            new DataDescriptor()
            {
                ID = DataID.REMAINING_TRACK_TIME,
                Name = "iTunes remaining track time",
                Description = "Text string that holds the remaining track time for the currently playing track. Formatted as mm:ss.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.TRACK_NAME_SOURCE,
                Name = "iTunes track name",
                Description = "Text string that holds the name of the current track.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.ARTIST_NAME_SOURCE,
                Name = "iTunes artist name",
                Description = "Text string that holds the artist name for the current track.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.TRACK_ARTIST_NAME_SOURCE,
                Name = "iTunes track-artist name",
                Description = "Text string that holds the track and artist names (track-artist) for the current track.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.ALBUM_NAME_SOURCE,
                Name = "iTunes album name",
                Description = "Text string that holds the album name for the current track.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.POSITION_IN_PLAYLIST_SOURCE,
                Name = "iTunes track position in playlist",
                Description = "Text string that holds the track position in the current playlist. i.e '5 of 12 in Rock'.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.BIT_RATE_SOURCE,
                Name = "iTunes track bit rate",
                Description = "Text string that holds the bit rate of the current track.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.ALBUM_ART_SOURCE,
                Name = "iTunes album artwork",
                Description = "Album artwork image for the current track if available.",
                DataType = typeof(System.Drawing.Image)
            }
        };

        /// <summary>
        /// Playlist and library list sources. Each declares the type it supplies, as the host reads
        /// the declared DataType.
        /// </summary>
        public static List<DataDescriptor> PlaylistDataSources = new List<DataDescriptor>(){
            new DataDescriptor()
            {
                // Output of this source feeds the playlist sink, ID 100.
                ID = DataID.PLAYER_PLAYLIST_SOURCE,
                Name = "iTunes Playlists Source",
                Description = "Supplies a list of available iTunes playlists",
                DataType = typeof(List<string>)
            },
            new DataDescriptor()
            {
                ID = DataID.PLAYLIST_ITEMS_SOURCE,
                Name = "iTunes Now Playing Source",
                Description = "Supplies a list of items in the current playlist",
                DataType = typeof(List<string>)
            },
            new DataDescriptor()
            {
                ID = DataID.ACTIVE_PLAYLIST_NAME_SOURCE,
                Name = "iTunes Playlist Name",
                Description = "The name of the current playlist.",
                DataType = typeof(string)
            },
            new DataDescriptor()
            {
                ID = DataID.ALBUM_MENU_SOURCE,
                Name = "iTunes Albums Source",
                Description = "Supplies a list of albums in the iTunes library.",
                DataType = typeof(List<string>)
            },
            new DataDescriptor()
            {
                ID = DataID.ARTIST_MENU_SOURCE,
                Name = "iTunes Artists Source",
                Description = "Supplies a list of artists in the iTunes library.",
                DataType = typeof(List<string>)
            },
            new DataDescriptor()
            {
                ID = DataID.COMPOSER_MENU_SOURCE,
                Name = "iTunes Composers Source",
                Description = "Supplies a list of composers in the iTunes library.",
                DataType = typeof(List<string>)
            },
            new DataDescriptor()
            {
                ID = DataID.GENRE_MENU_SOURCE,
                Name = "iTunes Genres Source",
                Description = "Supplies a list of genres in the iTunes library.",
                DataType = typeof(List<string>)
            },
            new DataDescriptor()
            {
                ID = DataID.PLAYLIST_PREVIEW_SOURCE,
                Name = "iTunes Playlist Preview source",
                Description = "A list of items in the selected preview playlist. The parent menu databinding must bind to a playlist preview sink.",
                DataType = typeof(List<string>)
            },
            new DataDescriptor()
            {
                ID = DataID.ARTIST_ALBUM_PREVIEW_SOURCE,
                Name = "iTunes Artist Album Preview Source",
                Description = "A list of albums in the selected artist preview playlist. The parent menu databinding must bind to a artists playlist preview sink.",
                DataType = typeof(List<string>)
            }
        };

        /// <summary>
        /// Volume as a number and as text, the text a formatted string such as 25%.
        /// </summary>
        public static List<DataDescriptor> VolumeDataSources = new List<DataDescriptor>(){
            new DataDescriptor()
            {
                // This is the numeric form of the volume. VOLUME_TEXT, next in the list, carries
                // the same level as text such as 25%. A binding that needs arithmetic or
                // comparison should use this int source, while a display label can use the text
                // one. Both share the 0 to 100 range that the volume sink accepts.
                ID = DataID.VOLUME_SOURCE,
                Name = "iTunes volume source",
                Description = "Integer value that holds the iTunes volume. Range 0 - 100",
                DataType = typeof(int)
            },
            new DataDescriptor()
            {
                ID = DataID.VOLUME_TEXT,
                Name = "iTunes volume text source",
                Description = "Text string that holds the iTunes volume formatted as a percentage, i.e. 25%.",
                DataType = typeof(string)
            }
        };

        /// <summary>
        /// One boolean per ApplicationState transition plus installed state, so a host can enable
        /// or hide controls depending on whether iTunes is usable.
        /// </summary>
        public static List<DataDescriptor> ApplicationDataSources = new List<DataDescriptor>(){
            new DataDescriptor()
            {
                // Installed is separate from open: iTunes can be installed but closed.
                ID = DataID.IS_APP_INSTALLED,
                Name = "iTunes application installed source",
                Description = "Boolean set to true if iTunes is installed",
                DataType = typeof(bool)
            },
            new DataDescriptor()
            {
                ID = DataID.IS_APP_OPEN,
                Name = "iTunes application open source",
                Description = "Boolean set to true if iTunes is open",
                DataType = typeof(bool)
            },
            new DataDescriptor()
            {
                ID = DataID.IS_APP_OPENING,
                Name = "iTunes application opening source",
                Description = "Boolean set to true if iTunes is opening",
                DataType = typeof(bool)
            },
            new DataDescriptor()
            {
                ID = DataID.IS_APP_CLOSING,
                Name = "iTunes application closing source",
                Description = "Boolean set to true if iTunes is closing",
                DataType = typeof(bool)
            },
            new DataDescriptor()
            {
                ID = DataID.APP_NAME,
                Name = "iTunes application name source",
                Description = "Text string set to 'iTunes'",
                DataType = typeof(string)
            }
        };
    }
}
