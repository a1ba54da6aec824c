namespace Winamp.MediaLibrary
{
    /// <summary>
    /// One track of the media library, as MLDatabase reads it from main.dat.
    /// </summary>
    public class TrackRecord
    {
        public string FileName;
        public string Title;
        public string Artist;
        public string Album;
        public string Genre;
        public string Comment;
        public string Tuid2;
        public string Composer;
        public int Year;
        public int TrackNo;
        public int Length;
        public int Type;
        public int LastUpd;
        public int LastPlay;
        public int Rating;
        public int PlayCount;
        public int FileTime;
        public int FileSize;
        public int BitRate;
    }

    /// <summary>
    /// An entry of main.idx: where a record starts in main.dat.
    /// </summary>
    public class IndexRecord
    {
        public int Offset;
        public int Index;
    }

    /// <summary>
    /// A column definition read from main.dat.
    /// </summary>
    public class ColumnField
    {
        public int ID;
        public string Name;
        public ColumnType TypeOfColumn;
    }
}
