/*
 * Reads the iTunes library through its COM object model to build lists of album, track and
 * playlist names, and builds one throwaway playlist from a search. The iTunesApp handle is given
 * after construction through SetiTunesApp, and every query goes through it. Library searches match
 * loosely, so each query filters the hits again on an exact field comparison. CreatePlaylist and
 * CreatePlaylistForGenre share CreateVectirPlaylist, which removes any earlier "Vectir Playlist"
 * (found through GetPlaylists) before it creates and fills a new one.
 */
using System;
using System.Collections.Generic;
using iTunesLib;
using System.Linq;

namespace iTunesPlugin.Control
{
    public class iTunesLibrary
    {
        /// <summary>
        /// COM handle set by SetiTunesApp; null until then, and most methods check it before use.
        /// </summary>
        private iTunesApp app;
        /// <summary>
        /// Logging callback from the controller; used here only to report failures while building a
        /// playlist.
        /// </summary>
        ITunesController.ITunesLogDelegate itunesLogDlgt;

        public iTunesLibrary(ITunesController.ITunesLogDelegate itunesLogDelegate)
        {
            this.itunesLogDlgt = itunesLogDelegate;
        }

        /// <summary>
        /// Can also swap the handle later; every method reads whichever handle is current.
        /// </summary>
        public void SetiTunesApp(iTunesLib.iTunesApp itunesapp)
        {
            this.app = itunesapp;
        }

        /// <summary>
        /// Searches the artist field and keeps the albums of tracks whose artist matches exactly
        /// and whose album is set, then removes duplicates and sorts. A COM error ends the loop
        /// early, and the names collected so far are still sorted and returned. Example: if a
        /// search for "Ann" also hits tracks by "Anna", only albums credited exactly to "Ann" are
        /// kept.
        /// </summary>
        public List<string> GetAlbumNamesForArtist(string artistName)
        {
            List<string> AlbumNames = new List<string>();

            try
            {
                IITTrackCollection foundTracks = app.LibraryPlaylist.Search(artistName, ITPlaylistSearchField.ITPlaylistSearchFieldArtists);

                foreach (IITTrack cur_track in foundTracks)
                {
                    string album = cur_track.Album;

                    // Only albums of tracks with the exact artist name, as the search also matches partly
                    if (cur_track.Artist == artistName && !String.IsNullOrEmpty(album))
                    {
                        // Contains uses case-sensitive ordinal equality, so "Live" and "live" are
                        // kept as two albums.
                        if (!AlbumNames.Contains(album))
                            AlbumNames.Add(album);
                    }

                }
            }
            catch (System.Exception)
            {
            }

            AlbumNames.Sort();

            return AlbumNames;
        }

        //
        //  Get a list of track names in iTunesLibrary where name is present
        //  in the specified type
        //
        public List<string> GetTrackNamesForField(string name, ITPlaylistSearchField type)
        {
            List<string> TrackNames = new List<string>();

            if (app != null)
            {
                try
                {
                    if (app.LibraryPlaylist != null)
                    {
                        IITTrackCollection foundTracks;
                        // The search is loose, so the loop below filters the hits per field.
                        foundTracks = app.LibraryPlaylist.Search(name, type);
                        List<IITTrack> ltracks = new List<IITTrack>();
                        foreach (IITTrack cur_track in foundTracks)
                        {
                            ltracks.Add(cur_track);
                        }
                        
                        // For albums the tracks are sorted by track number before de-duplication.
                        // The names therefore follow album order, and of two tracks with the same
                        // name the lower-numbered one is kept. Example: tracks numbered 3, 1, 2
                        // come back as the names of 1, 2, 3.
                        if (type == ITPlaylistSearchField.ITPlaylistSearchFieldAlbums)
                            ltracks = ltracks.OrderBy(i => i.TrackNumber).ToList();

                        // Only the album, artist and composer fields add names; any other search
                        // field returns an empty list.
                        foreach (var cur_track in ltracks)
                        {
                            // Only add tracks with matching album name due to search bug, only track names are
                            // returned in a non-deep search
                            if (type == ITPlaylistSearchField.ITPlaylistSearchFieldAlbums)
                            {
                                if (cur_track.Album == name)
                                    if (!TrackNames.Contains(cur_track.Name))
                                        TrackNames.Add(cur_track.Name);
                            }

                                
                            // Only add tracks with matching artist name as search seems to be broken
                            else if (type == ITPlaylistSearchField.ITPlaylistSearchFieldArtists)
                            {
                                if ((cur_track.Artist == name) &&
                                    (!TrackNames.Contains(cur_track.Name)))
                                    TrackNames.Add(cur_track.Name);
                            }

                            else if (type == ITPlaylistSearchField.ITPlaylistSearchFieldComposers)
                            {
                                if ((cur_track.Composer == name) &&
                                    (!TrackNames.Contains(cur_track.Name)))
                                    TrackNames.Add(cur_track.Name);
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }

            // Empty when no app is set, the library playlist is null or nothing matches; on a COM
            // error the names gathered so far are returned.
            return TrackNames;
        }
        //
        //  Get a list of track names in iTunesLibrary with the specified genre
        //
        public List<string> GetTrackNamesForGenre(string genre)
        {
            List<string> TrackNames = new List<string>();

            if (app != null)
            {
                try
                {
                    if (app.LibraryPlaylist != null)
                    {
                        IITTrackCollection foundTracks;
                        // Searches every field for the genre text, then keeps only exact genre
                        // matches.
                        foundTracks = app.LibraryPlaylist.Search(genre, ITPlaylistSearchField.ITPlaylistSearchFieldAll);

                        foreach (IITTrack cur_track in foundTracks)
                        {
                            // Only add tracks with matching genre
                            {
                                // Unlike GetTrackNamesForField, names are not de-duplicated here,
                                // so two tracks with the same name both appear.
                                if (cur_track.Genre == genre)
                                    TrackNames.Add(cur_track.Name);
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }

            return TrackNames;
        }

        
        /// <summary>
        /// Track names of the named playlist, in playlist order; an unknown name or no app gives an
        /// empty list.
        /// </summary>
        public List<string> GetTrackNamesForPlaylist(string playlistName)
        {
            List<string> TrackNames = new List<string>();

            IITPlaylist playlist = GetPlaylist(playlistName);
            if (playlist != null)
            {
                try
                {
                    foreach (IITTrack track in playlist.Tracks)
                    {
                        TrackNames.Add(track.Name);
                    }
                }
                catch (System.Exception)
                {

                }
            }

            return TrackNames;
        }

        /// <summary>
        /// Compares names exactly against the list from GetPlaylists. When several playlists share
        /// a name, the last one wins, and because library-source playlists are added last, a
        /// library playlist takes precedence over another source's playlist of the same name.
        /// </summary>
        public IITPlaylist GetPlaylist(string playlistName)
        {
            IITPlaylist foundPlaylist = null;

            if (app != null)
            {
                List<IITPlaylist> playlists = GetPlaylists();
                foreach (IITPlaylist playlist in playlists)
                {
                    if (playlist.Name == playlistName)
                    {
                        foundPlaylist = playlist;
                    }

                }
            }

            return foundPlaylist;
        }

        /// <summary>
        /// Lists playlists of every non-library source first and the library source's playlists
        /// after them, leaving out each source's main library playlist. It uses app without a null
        /// check; both callers here check app first.
        /// </summary>
        public List<IITPlaylist> GetPlaylists()
        {
            List<IITPlaylist> Playlists = new List<IITPlaylist>();
                 // iTunes source layout
	            //
                // LIBRARY
                // --------
                // Music
                // Movies
                // TV Shows
                // Podcasts
                // (more Library content, such as Radio, Audiobooks, Purchased, etc.)
                // --------
                // Genius
                // [Saved Playlists]
                //
                // PLAYLISTS
                // --------
                // Party Shuffle
                // [Built-in Playlists]
                //    Music
                //    Movies
                //    TV Shows
                //    Podcasts
                // [Other playlists]
                //
                // STORE
                // --------
                // Shared Music
                // --------
                // [Other shared libraries]
                //
                // DEVICES
                // --------
                // [Connected devices, including iPod, iPhone, iPad, Apple TV, and iDevice backups]
                // --------
                // Burned CD
                // --------
                // Purchased MP3 CD
                //

            // Add playlists of the non-library sources
            for (int i = 0; i < app.Sources.Count; i++)
            {
                // The counter is offset by one, so the indices read run from 1 to Count. The
                // library source is skipped here because it is added separately below.
                if (app.Sources[i + 1].Kind != ITSourceKind.ITSourceKindLibrary)
                {
                    foreach (IITPlaylist playlist in app.Sources[i + 1].Playlists)
                    {
                        // Skip library playlists
                        if (playlist.Kind != ITPlaylistKind.ITPlaylistKindLibrary)
                            Playlists.Add(playlist);
                    }
                }
            }
            
            // Add library playlists
            foreach (IITPlaylist playlist in app.LibrarySource.Playlists)
            {
                // Skip library playlists
                if (playlist.Kind != ITPlaylistKind.ITPlaylistKindLibrary)
                    Playlists.Add(playlist);
            }

            return Playlists;
        }

        /// <summary>
        /// Replace the Vectir playlist with the library tracks whose field equals the item (an
        /// album in track order), and play it if asked. False when no track matches.
        /// </summary>
        public bool CreatePlaylist(string item, ITPlaylistSearchField field, bool play)
        {
            // Chooses the track property to compare with the item: album or artist for those
            // fields, and composer for any other field.
            Func<IITTrack, string> value = t => field == ITPlaylistSearchField.ITPlaylistSearchFieldAlbums ? t.Album
                : field == ITPlaylistSearchField.ITPlaylistSearchFieldArtists ? t.Artist : t.Composer;
            // Example: item "Blue" with the album field puts the tracks whose Album is exactly
            // "Blue" into "Vectir Playlist - Blue", ordered by track number.
            return CreateVectirPlaylist(item, field, t => value(t) == item, play);
        }

        public bool CreatePlaylistForGenre(string genre, bool play)
        {
            return CreateVectirPlaylist(genre, ITPlaylistSearchField.ITPlaylistSearchFieldAll, t => t.Genre == genre, play);
        }

        /// <summary>
        /// Tracks are gathered and checked before the old playlist is deleted, so a search with no
        /// hits leaves the previous Vectir playlist in place. Any COM failure is logged and returns
        /// false. A failure after the deletion can leave no Vectir playlist or a partly filled one.
        /// </summary>
        private bool CreateVectirPlaylist(string item, ITPlaylistSearchField field, Func<IITTrack, bool> matches, bool play)
        {
            if (app == null)
            {
                return false;
            }

            try
            {
                List<IITTrack> tracks = app.LibraryPlaylist.Search(item, field).Cast<IITTrack>().Where(matches).ToList();
                if (tracks.Count == 0)
                {
                    return false;
                }
                if (field == ITPlaylistSearchField.ITPlaylistSearchFieldAlbums)
                {
                    tracks = tracks.OrderBy(t => t.TrackNumber).ToList();
                }

                DeleteVectirPlaylist();
                // The cast to IITUserPlaylist makes AddTrack available. The shared name prefix is
                // what DeleteVectirPlaylist searches for.
                IITUserPlaylist playlist = (IITUserPlaylist)app.CreatePlaylist("Vectir Playlist - " + item);
                foreach (IITTrack track in tracks)
                {
                    playlist.AddTrack(track);
                }
                if (play)
                {
                    playlist.PlayFirstTrack();
                }
                return true;
            }
            catch (System.Exception e)
            {
                itunesLogDlgt("CreatePlaylist exception - " + e.Message, EvriNo.PluginLogCategory.General);
                return false;
            }
        }

        /// <summary>
        /// Deletes every user playlist whose name contains "Vectir Playlist", in any source,
        /// stopping playback before each deletion. A COM error ends the loop and is ignored, so any
        /// later matches remain.
        /// </summary>
        private void DeleteVectirPlaylist()
        {
            if (app != null)
            {
                List<IITPlaylist> playlists = GetPlaylists();
                try
                {
                    foreach (IITPlaylist playlist in playlists)
                    {
                        if (playlist.Name.Contains("Vectir Playlist"))
                        {
                            // A matching playlist that is not an IITUserPlaylist, such as a device
                            // copy, can't be deleted and is passed over.
                            IITUserPlaylist upl = playlist as IITUserPlaylist;
                            if (upl != null)
                            {
                                app.Stop();
                                upl.Delete();
                            }
                        }
                    }
                }
                catch (System.Exception)
                {

                }
            }
        }

    }
}
