using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Winamp.MediaLibrary;

namespace Winamp
{
	/// <summary>
	/// Helper methods for media library playlists and tracks.
	/// </summary>
	public class Utility
	{
		#region Public Methods for Media libraries
		
		/// <summary>
		/// Get a list of all possible playlist items
		/// </summary>
		/// <returns></returns>
		public static List<string> GetMLPlaylistNames(string mlDbPath)
		{
            // Empty list is returned, not null, when the folder or file is missing or the XML
            // fails to parse.
            List<string> result = new List<string>(1);
			
            if (!Directory.Exists(mlDbPath))
			{
				return result;
			}
			
			// Plain concatenation, so mlDbPath must end with a directory separator; without it the
			// file name joins the folder name.
			string playlistsFile = mlDbPath + "playlists.xml";
			
			if (!File.Exists(playlistsFile))
			{
				return result;
			}
			
			XmlTextReader xmlReader = null;
			try
			{
				xmlReader = new System.Xml.XmlTextReader(playlistsFile);
				if (xmlReader != null)
				{
					// Ignore is set so a DOCTYPE in the file neither stops the read nor gets
					// processed.
					xmlReader.DtdProcessing = DtdProcessing.Ignore;
					while (xmlReader.Read())
					{						
						if ((xmlReader.NodeType == XmlNodeType.Element))
						{
							// Collects the value of every "title" attribute on any element, at any
							// depth, in document order; duplicates are kept.
							while (xmlReader.MoveToNextAttribute())
							{							
								if (xmlReader.Name == "title")
								{
									result.Add(xmlReader.Value);
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
				// ignore
			}
			finally
			{
				if (xmlReader != null)
				{
					xmlReader.Close();
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Get a list of all possible playlist item names for a given playlist.
		/// </summary>
		/// <returns></returns>
		public static List<string> GetMLPlaylistItems(string playlistPath)
		{
			string resultString;
			int pos;
			string line;
			
			List<string> result = new List<string>(1);
			
			StreamReader file = null;
			
			try
			{
				// Throws for a missing or unreadable path, which falls through to the catch below.
				file = new StreamReader(playlistPath);
			}
			catch (Exception)
			{
				try
				{
					// Couldn't read file, try to read from server
					// The reader only moves to content and nothing is read from it, so result
					// stays empty on this path.
					XmlTextReader onlineReader = new XmlTextReader("http://www.downloads.example/download/pc/" + "ml-playlist-" + playlistPath.Replace(" ", "-") + ".xml");
					if (onlineReader != null)
					{
						onlineReader.DtdProcessing = DtdProcessing.Ignore;
						onlineReader.MoveToContent();
					}
				}
				catch (Exception)
				{
					// Ignore
				}
			}
			
			if (file != null)
			{				
				// Only lines containing "#EXTINF" count; their text after the first comma is taken
				// as the name, e.g. "#EXTINF:215,A - B" gives "A - B".
				while ((line = file.ReadLine()) != null)
				{										
					if (line.Contains("#EXTINF"))
					{
						pos = line.IndexOf(",");
						
						// A line with no comma is skipped.
						if (pos > -1)
						{
							resultString = line.Substring(pos + 1);
							
							if (resultString != null)
							{
								result.Add(resultString);
							}
						}
					}
				}
				
				// Not reached if ReadLine throws, which leaves the file open.
				file.Close();
			}
			
			return result;
		}
		
		/// <summary>
		/// Get a list of the track names on an album, in play order
		/// </summary>
		/// <returns></returns>
		public static List<string> GetTrackNamesForAlbum(string albumName, List<TrackRecord> trackRecords)
		{			
			List<string> result = new List<string>(1);
			
			List<TrackRecord> trackList = new List<TrackRecord>(1);
			
			// Add the albumns to the list
			foreach (TrackRecord curTrack in trackRecords)
			{
				// Exact, case-sensitive match, so "Album" and "album" are different albums.
				if (curTrack.Album == albumName)
				{
					trackList.Add(curTrack);
				}
			}
						
			// Create the browseListing
			trackList.Sort(CompareTracksByPlayOrder);	
			
			// Generate the playlist names
			foreach (TrackRecord track in trackList)
			{	
				// Tracks with a null title are filtered after sorting, so they still take part in
				// the sort.
				if (track.Title != null)
				{
					result.Add(track.Title);
				}
			}
			
			return result;
		}

		/// <summary>
		/// Constructs a list of trackNames by artist name.
		/// </summary>
		/// <returns></returns>
		public static List<string> GetTrackNamesForArtist(string artistName, List<TrackRecord> trackRecords)
		{
			List<string> result = new List<string>(1);
			
			// Add the tracks to the list
			foreach (TrackRecord curTrack in trackRecords)
			{
				if (curTrack.Artist == artistName)
				{
					if (curTrack.Title != null)
					{
						result.Add(curTrack.Title);
					}
				}
			}
						
			// Culture-sensitive string sort of titles; duplicates are kept.
			result.Sort();
			
			return result;
		}

		/// <summary>
		/// Constructs a list of unique album names by artist name.
		/// </summary>
		/// <returns></returns>
		public static List<string> GetAlbumNamesForArtist(string artistName, List<TrackRecord> trackRecords)
		{
			List<string> result = new List<string>(1);
			
			// Add the tracks to the list
            foreach(TrackRecord track in trackRecords)
			{
				if (track.Artist == artistName)
				{
					// Null, empty and repeated album names are left out; Contains makes this
					// quadratic in the number of albums.
					if (track.Album != null && !result.Contains(track.Album) && track.Album.Length > 0)
					{
						result.Add(track.Album);
					}
				}
			}
						
			result.Sort();
			
			return result;
		}

		/// <summary>
		/// Constructs a list of trackNames by composer.
		/// </summary>
		/// <returns></returns>
		public static List<string> GetTrackNamesForComposer(string composerName, List<TrackRecord> trackRecords)
		{
			List<string> result = new List<string>(1);
			
			// Add the tracks to the list
            foreach(TrackRecord track in trackRecords)
			{
				if (track.Composer == composerName)
				{
					if (track.Title != null)
					{
						result.Add(track.Title);
					}
				}
			}
						
			result.Sort();
			
			return result;
		}

		/// <summary>
		/// Constructs a list of trackNames by genre.
		/// </summary>
		/// <returns></returns>
		public static List<string> GetTrackNamesForGenre(string genre, List<TrackRecord> trackRecords)
		{
			List<string> result = new List<string>(1);
			
			// Add the tracks to the list
            foreach(TrackRecord track in trackRecords)
			{
				if (track.Genre == genre)
				{
					if (track.Title != null)
					{
						result.Add(track.Title);
					}
				}
			}
						
			result.Sort();
			
			return result;
		}

		/// <summary>
		/// Get a list of tracks for an album name
		/// </summary>
		/// <returns></returns>
		public static List<TrackRecord> GetTrackRecordsForAlbum(string albumName, List<TrackRecord> trackRecords)
		{			
			List<TrackRecord> result = new List<TrackRecord>(1);
			
			// Add the albumns to the list
            foreach(TrackRecord track in trackRecords)
			{
				// Unlike GetTrackNamesForAlbum, null-titled tracks are filtered before sorting.
				if (track.Album == albumName)
				{
					if (track.Title != null)
					{
						result.Add(track);
					}
				}
			}
						
			// Sort the results by play order
			result.Sort(new Comparison<TrackRecord>(CompareTracksByPlayOrder));	
			
			return result;
		}

		/// <summary>
		/// Constructs a list of trackRecords by artist name.
		/// </summary>
		/// <returns></returns>
		public static List<TrackRecord> GetTrackRecordsForArtist(string artistName, List<TrackRecord> trackRecords)
		{
			List<TrackRecord> result = new List<TrackRecord>(1);
			
			// Add the tracks to the list
            foreach(TrackRecord track in trackRecords)
			{
				if (track.Artist == artistName)
				{
					if (track.Title != null)
					{
						result.Add(track);
					}
				}
			}
			
			// Artist, composer and genre record lists keep library order and are not sorted,
			// unlike the name lists.
			return result;
		}

		/// <summary>
		/// Constructs a list of trackRecords by composer.
		/// </summary>
		/// <returns></returns>
		public static List<TrackRecord> GetTrackRecordsForComposer(string composerName, List<TrackRecord> trackRecords)
		{
			List<TrackRecord> result = new List<TrackRecord>(1);
			
			// Add the tracks to the list
            foreach(TrackRecord track in trackRecords)
			{
				if (track.Composer == composerName)
				{
					if (track.Title != null)
					{
						result.Add(track);
					}
				}
			}
			
			return result;
		}

		/// <summary>
		/// Constructs a list of trackRecords by genre.
		/// </summary>
		/// <returns></returns>
		public static List<TrackRecord> GetTrackRecordsForGenre(string genre, List<TrackRecord> trackRecords)
		{
			List<TrackRecord> result = new List<TrackRecord>(1);
			
			// Add the tracks to the list
            foreach(TrackRecord track in trackRecords)
			{
				if (track.Genre == genre)
				{
					if (track.Title != null)
					{
						result.Add(track);
					}
				}
			}
			
			return result;
		}		
		
		/// <summary>
		/// Comparison method used by GetTrackRecordsForAlbum
		/// </summary>
		/// <returns></returns>
		public static int CompareTracksByPlayOrder(TrackRecord x, TrackRecord y)
		{
			// Orders by TrackNo only, ascending; equal numbers compare as 0 with no tiebreak.
			if (x.TrackNo < y.TrackNo)
			{
				return -1;				
			}
            else
			{
				if (x.TrackNo > y.TrackNo)
				{
					return 1;
				}
                else
				{
					return 0;
				}
			}            
		}

		/// <summary>
		/// Used for showing the title in the playlist
		/// </summary>
		/// <returns></returns>
		public static string GetPlaylistTrackTitle(string trackName, List<TrackRecord> trackRecords)
		{
			string result = "Track not found!";
			
			// Every match overwrites the last, so with duplicate titles the last matching track
			// wins; with none the placeholder text is returned.
			foreach(TrackRecord track in trackRecords)
			{
				if (track.Title == trackName)
				{
					result = track.Artist + " - " + track.Title;
				}
			}
								
			return result;
		}
		
		/// <summary>
		/// Write an M3U playlist file for the given tracks
		/// </summary>
		/// <returns></returns>
		public static bool WriteM3UFile(List<TrackRecord> trackRecords, string fileName)
		{
			bool result = false;
			
			// Matches ".m3u" anywhere in the name, so "a.m3u8" or "x.m3u.bak" gets no extension
			// added.
			if (!fileName.Contains(".m3u"))
			{
				fileName += ".m3u";
			}
			
			StreamWriter writer = null; 			
			try
			{
				// false overwrites any existing file; UTF-8 here writes a byte order mark.
				writer = new StreamWriter(fileName, false, System.Text.Encoding.UTF8);
				
				writer.WriteLine("#EXTM3U");
				foreach(TrackRecord track in trackRecords)
				{ 
                    // Each entry is an EXTINF line, "#EXTINF:<length>,<artist> - <title>",
                    // followed by the path line; e.g. length 215 gives "#EXTINF:215,A - B".
                    writer.WriteLine("#EXTINF:" + track.Length.ToString() + "," + track.Artist + " - " + track.Title); 
                    writer.WriteLine(track.FileName);
				}
				result = true;
			}
			catch(Exception)
			{
				// Ignore
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
				}
			}
			
			// True once every track is written.
			return result;
		}
		#endregion
			
		#region General stuff
		
		/// <summary>
		/// Get the playlist that we can use to generate playlist previews form
		/// </summary>
        /// 
		public static string GetTempM3uPlaylistName()
		{
			// Same folder as GetTempDir; every preview writes the same fixed file name, so each
			// one overwrites the last.
			string folderSpec = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)+ "\\Vectir"+ "\\Temp";
			
			if (!Directory.Exists(folderSpec))
			{
				Directory.CreateDirectory(folderSpec);
			}
			
			return folderSpec + "\\winampTemp.m3u";
		}
		
		/// <summary>
		/// Get the temporary folder used for playlist previews
		/// </summary>
        /// 
		public static string GetTempDir()
		{
			string folderSpec = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)+ "\\Vectir"+ "\\Temp";
			
			if (!Directory.Exists(folderSpec))
			{
				Directory.CreateDirectory(folderSpec);
			}
			
			return folderSpec;
		}
			
		/// <summary>
		/// Reads bytes up to the first zero and decodes them as UTF-8; the buffer must be
		/// zero-terminated, and a zero first byte gives an empty string.
		/// </summary>
		public unsafe static string GetUTF8String(sbyte* buffer)
		{
			byte[] temp = new byte[0];
            if(*buffer != 0)
            {
                sbyte* iter = buffer;
                do
                {
                    // Grows the array one byte at a time, so cost is quadratic in the string
                    // length.
                    Array.Resize<byte>(ref temp, temp.Length + 1);
                    temp[temp.Length - 1] = (byte)*iter;
                    iter++;
                }
                while(*iter != 0);
            }

			 // Complete the result
			return System.Text.Encoding.UTF8.GetString(temp);
		}		
		
		#endregion
	}
}
