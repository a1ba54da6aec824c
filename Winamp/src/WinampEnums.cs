using System;
using EvriNo;

#region Structs
namespace Winamp
{
    public delegate bool InvokeMethodDelegate();

    public delegate void WinampDataEventDelegate(DataSourceEventArgs evArgs);

    public delegate void WinampEventDelegate(PluginEventArgs evArgs);

    public delegate void WinampLogDelegate(string mssg, PluginLogCategory category);

    #region playerstate enum
    
    /// <summary>
    /// Represents the state of the player
    /// </summary>
    public enum PlayerState : int
    {
        /// <summary>
        /// Explicit values; code that stores or compares these as ints depends on them.
        /// </summary>
        Playing = 0,
        Paused = 1,
        Stopped = 2,
        Unknown = 3
    }
	#endregion
	#region applicationstate enum
    
    /// <summary>
    /// Represents the state of the controller
    /// </summary>
	public enum ApplicationState : int
	{		
		/// <summary>
		/// Explicit values; code that compares these as ints depends on them.
		/// </summary>
		Closed = 0,
		Opening = 1,
		Open = 2,
		Closing = 3
	}
	
	#endregion
	#region PlaylistPreviewSource enum
    /// <summary>
    /// Represents the source of a playlist relative to the media library
    /// </summary>
	public enum PlaylistPreviewSource : int
	{		
		/// <summary>
		/// Explicit values; keep them fixed if they are stored or compared as ints.
		/// </summary>
		MediaLibrary = 0,
		File = 1,
		Album = 2,
		Artist = 3,
		Genre = 4,
		Composer = 5
	}
	#endregion
}

namespace Winamp.MediaLibrary
{
    /// <summary>
    /// Represents the field types of the Media Library
    /// </summary>
    public class FieldTypes
    {
        /// <summary>
        /// Plain int constants rather than an enum, so they can be compared directly with raw
        /// field-type numbers.
        /// </summary>
        public const int Column = 0;
        public const int Index = 1;
        public const int Redirector = 2;
        public const int String = 3;
        public const int Integer = 4;
        public const int Boolean = 5;
        public const int Binary = 6;
        public const int GUID = 7;
        public const int Unknown = 8;
        public const int Float = 9;
        public const int DateTime = 10;
        public const int Length = 11;
        public const int FileName = 12;
    }

    /// <summary>
    /// Represents the columns of the Media Library
    /// </summary>
    public enum ColumnType : int
    {
        Filename = 0,
        Title,
        Artist,
        Album,
        Year,
        Genre,
        Comment,
        Trackno,
        /// <summary>
        /// Explicit values go out of order here: Lastupd = 10 skips 8 and 9, which are given to
        /// Length and Type at the end.
        /// </summary>
        Lastupd = 10,
        Lastplay,
        Rating,
        Tuid2,
        PlayCount,
        FileTime,
        FileSize,
        BitRate,
        Composer,
        /// <summary>
        /// Unknown follows Composer and takes the next value in sequence, not a fixed one.
        /// </summary>
        Unknown,
        Type = 9,
        Length = 8
    }
}
#endregion
