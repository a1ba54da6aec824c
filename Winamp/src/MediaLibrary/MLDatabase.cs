/*
 * Reads a Winamp media library database from two files: an index file that lists where each record
 * starts, and a data file in which each record is a chain of fields linked by next-field offsets.
 * The constructor chooses the folder, and GetRecordCount and GetIndexRecords parse the index file.
 * GetTracks walks every chain, gathering column definitions into one list that all chains share.
 * It then maps later string and integer fields onto TrackRecord properties through that list.
 * Column names become ColumnType values in GetTypeFromName, and read errors are swallowed, with
 * GetTracks keeping the last message for LastError.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Winamp.MediaLibrary
{
    public class MLDatabase
    {
        /// <summary>
        /// Null when neither candidate folder exists; File.Exists returns false for a null path, so
        /// every reader then returns zero, an empty list or an empty array instead of throwing.
        /// </summary>
        private string mlDBIndexPath;
        private string mlDBDataPath;
        /// <summary>
        /// Set only in the catch block of GetTracks and never cleared, so after a clean call it can
        /// still hold a message from an earlier one.
        /// </summary>
        private string lastError;
        private WinampLogDelegate winampLogDlgt;

        public MLDatabase(WinampLogDelegate dlgt)
        {
            winampLogDlgt = dlgt;
            // The per-user application data folder is tried first and the program files folder is
            // the fallback; if neither exists, both paths stay null.
            string mlDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Winamp\Plugins\ml";
            if (!Directory.Exists(mlDir))
            {
                mlDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Winamp\Plugins\ml";
            }
            if (Directory.Exists(mlDir))
            {
                mlDBIndexPath = mlDir + @"\main.idx";
                mlDBDataPath = mlDir + @"\main.dat";
            }
        }

        /// <summary>
        /// Returns the count stored after the 8-byte header of the index file, or 0 when the file
        /// is missing, the header isn't the expected ASCII tag, or the read fails.
        /// </summary>
        public int GetRecordCount()
        {
            int recordCount = 0;

            if (File.Exists(mlDBIndexPath))
            {
                BinaryReader br = new BinaryReader(File.OpenRead(mlDBIndexPath));
                try
                {
                    byte[] bytes = br.ReadBytes(8);
                    string hdr = Encoding.ASCII.GetString(bytes);
                    if (hdr == "NDEINDEX")
                    {
                        // BinaryReader reads little-endian, so this is the 32-bit value at byte
                        // offsets 8 to 11.
                        recordCount = br.ReadInt32();
                    }
                }
                catch( Exception ex)
                {
                }
                finally
                {
                    br.Close();
                }
            }

            return recordCount;
        }

        /// <summary>
        /// Walks every index entry's field chain in the data file. Only chains that read whole and
        /// don't contain a column or type-1 record become tracks.
        /// </summary>
        public List<TrackRecord> GetTracks()
        {
            if (!File.Exists(mlDBDataPath))
            {
                return new List<TrackRecord>();
            }

            List<TrackRecord> trackList = new List<TrackRecord>();
            // GetIndexRecords returns null when the index file fails to parse; turning that into
            // an empty array just makes the loop below not run.
            IndexRecord[] index = GetIndexRecords() ?? new IndexRecord[0];
            // Shared by all chains: a column header read in one chain decides how the fields of
            // every later chain are mapped, so header chains must come before data chains in index
            // order.
            List<ColumnField> currentColumns = new List<ColumnField>();
            BinaryReader br = new BinaryReader(File.OpenRead(mlDBDataPath));
            int dataRecInd = 0;
            foreach (IndexRecord indRec in index)
            {
                int offset = indRec.Offset;
                // Starts non-null; a column or index field sets it to null, which keeps the whole
                // chain out of the result.
                TrackRecord currentTrack = new TrackRecord();
                do
                {
                    try
                    {
                        // Each field starts with a fixed 14-byte header: column ID (1 byte), field
                        // type (1), data length (4), next-field offset (4) and one more 32-bit
                        // value that is read only to move past it.
                        br.BaseStream.Seek(offset, SeekOrigin.Begin);
                        byte columnID = br.ReadByte();
                        byte fieldType = br.ReadByte();
                        int dataLen = br.ReadInt32();
                        // The loop variable takes the next-field offset before the payload is
                        // parsed; an offset of 0 ends the chain after this field.
                        offset = br.ReadInt32();
                        int numRecords = br.ReadInt32();
                        switch (fieldType)
                        {
                            case FieldTypes.Column: // column header
                                ColumnField cf = new ColumnField();
                                cf.ID = columnID;
                                byte empty = br.ReadByte();  // unknown
                                empty = br.ReadByte();  // unknown
                                // The name has a one-byte length prefix, so it can be at most 255
                                // ASCII characters.
                                byte len = br.ReadByte();
                                byte[] nameBytes = br.ReadBytes(len);
                                cf.Name = Encoding.ASCII.GetString(nameBytes);
                                // Names are matched exactly; an unrecognised name gives
                                // ColumnType.Unknown, which neither Add method stores.
                                cf.TypeOfColumn = GetTypeFromName(cf.Name);
                                currentColumns.Add(cf);
                                currentTrack = null;
                                break;
                            case FieldTypes.Index:
                                currentTrack = null;
                                break;
                            case FieldTypes.Redirector:
                            case FieldTypes.Boolean:
                            case FieldTypes.Binary:
                            case FieldTypes.GUID:
                            case FieldTypes.Unknown:
                            case FieldTypes.Float:
                                // These payloads are skipped by their declared length; nothing
                                // reads past them, because the next iteration seeks to the stored
                                // offset.
                                br.ReadBytes(dataLen);
                                break;
                            case FieldTypes.String:
                            case FieldTypes.FileName:
                                bool isUnicode = false;
                                // String payloads carry their own 16-bit byte count and don't use
                                // dataLen.
                                ushort unicodeLen = br.ReadUInt16();
                                byte[] strbytes = br.ReadBytes(unicodeLen);
                                int strByteLen = strbytes.Length;
                                string strData;
                                // A leading FF FE byte-order mark means UTF-16 little-endian text:
                                // for the 8 bytes FF FE 41 00 42 00 43 00, the 6 bytes after the
                                // mark decode to "ABC". Without the mark, the bytes are read as
                                // ASCII.
                                if (strByteLen >= 2 && strbytes[0] == 0xFF && strbytes[1] == 0xFE)
                                {
                                    isUnicode = true;
                                    strData = Encoding.Unicode.GetString(strbytes, 2, strByteLen - 2);
                                }
                                else
                                {
                                    strData = Encoding.ASCII.GetString(strbytes);
                                }
                                strData = strData.Trim();
                                AddStringDataToTrack(columnID, strData, currentTrack, currentColumns);
                                break;
                            case FieldTypes.Integer:
                            case FieldTypes.DateTime:
                            case FieldTypes.Length:
                                // All three types are read as one raw 32-bit integer; no date or
                                // duration conversion happens here.
                                int intData = br.ReadInt32();
                                AddIntegerDataToTrack(columnID, intData, currentTrack, currentColumns);
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // A field that can't be read ends its chain, and the partial record is
                        // dropped.
                        lastError = e.Message;
                        offset = 0;
                        currentTrack = null;
                    }
                }
                while (offset != 0 && dataRecInd++ < 1000);
                // Reset so that each chain gets its own limit.
                dataRecInd = 0;

                // Only chains that kept a non-null track are added.
                if (currentTrack != null)
                {
                    trackList.Add(currentTrack);
                }
            }

            if (br != null)
            {
                br.Close();
            }
            return trackList;
        }

        public string LastError
        {
            get { return lastError; }
        }


        /// <summary>
        /// Index layout: the 8-byte tag, a 32-bit count, a 32-bit value held in version, then count
        /// entries of 8 bytes each.
        /// </summary>
        private IndexRecord[] GetIndexRecords()
        {
            IndexRecord[] indexRecords = new IndexRecord[0];
            if (File.Exists(mlDBIndexPath))
            {
                BinaryReader br = new BinaryReader(File.OpenRead(mlDBIndexPath));
                try
                {
                    byte[] bytes = br.ReadBytes(8);
                    string hdr = Encoding.ASCII.GetString(bytes);

                    int count = 0;
                    // If the tag doesn't match, count stays 0 and an empty array is returned, not
                    // null.
                    if (hdr == "NDEINDEX")
                    {
                        count = br.ReadInt32();
                        // A negative count makes the array allocation throw, which the catch turns
                        // into a null result.
                        indexRecords = new IndexRecord[count];
                        int version = br.ReadInt32();
                    }

                    for (int i = 0; i < count; i++)
                    {
                        // Each entry holds the data-file offset first and the index value second,
                        // so entry i starts at byte 16 + 8·i; for example, entry 2 starts at byte
                        // 32.
                        int offset = br.ReadInt32();
                        int indexval = br.ReadInt32();
                        IndexRecord rec = new IndexRecord();
                        rec.Index = indexval;
                        rec.Offset = offset;
                        indexRecords[i] = rec;
                    }
                }
                catch (Exception ex)
                {
                    // Null, unlike the empty array used for a missing file or a bad tag, tells the
                    // caller that parsing failed partway.
                    indexRecords = null;
                }
                finally
                {
                    br.Close();
                }
            }

            return indexRecords;
        }

        /// <summary>
        /// Looks up the column by ID and writes the value to the property for its type; IDs with no
        /// matching column, and column types not listed here, leave the track unchanged.
        /// </summary>
        private void AddIntegerDataToTrack(int columnID, int data, TrackRecord track, List<ColumnField> columns)
        {
            ColumnField col = GetColumn(columnID, columns);
            if (col != null)
            {
                switch (col.TypeOfColumn)
                {
                    case ColumnType.Year:
                        track.Year = data;
                        break;
                    case ColumnType.Trackno:
                        track.TrackNo = data;
                        break;
                    case ColumnType.Length:
                        track.Length = data;
                        break;
                    case ColumnType.Type:
                        track.Type = data;
                        break;
                    case ColumnType.Lastupd:
                        track.LastUpd = data;
                        break;
                    case ColumnType.Lastplay:
                        track.LastPlay = data;
                        break;
                    case ColumnType.Rating:
                        track.Rating = data;
                        break;
                    case ColumnType.PlayCount:
                        track.PlayCount = data;
                        break;
                    case ColumnType.FileTime:
                        track.FileTime = data;
                        break;
                    case ColumnType.FileSize:
                        track.FileSize = data;
                        break;
                    case ColumnType.BitRate:
                        track.BitRate = data;
                        break;
                }
            }
        }

        /// <summary>
        /// Works the same way for text columns: the first column with this ID picks the property,
        /// and unmatched IDs or unlisted types are ignored.
        /// </summary>
        private void AddStringDataToTrack(int columnID, string data, TrackRecord track, List<ColumnField> columns)
        {
            ColumnField col = GetColumn(columnID, columns);
            if (col != null)
            {
                switch (col.TypeOfColumn)
                {
                    case ColumnType.Filename:
                        track.FileName = data;
                        break;
                    case ColumnType.Title:
                        track.Title = data;
                        break;
                    case ColumnType.Artist:
                        track.Artist = data;
                        break;
                    case ColumnType.Album:
                        track.Album = data;
                        break;
                    case ColumnType.Genre:
                        track.Genre = data;
                        break;
                    case ColumnType.Comment:
                        track.Comment = data;
                        break;
                    case ColumnType.Tuid2:
                        track.Tuid2 = data;
                        break;
                    case ColumnType.Composer:
                        track.Composer = data;
                        break;
                }
            }
        }

        /// <summary>
        /// A linear search that returns the first column with the ID, or null; if IDs repeat, the
        /// header read earliest wins.
        /// </summary>
        private ColumnField GetColumn(int columnID, List<ColumnField> columns)
        {
            ColumnField outCol = null;
            foreach (ColumnField col in columns)
            {
                if (col.ID == columnID)
                {
                    outCol = col;
                    break;
                }
            }
            return outCol;
        }

        /// <summary>
        /// C# string equality is ordinal and case-sensitive, so "playCount" matches but "playcount"
        /// gives ColumnType.Unknown.
        /// </summary>
        private ColumnType GetTypeFromName(string columnName)
        {
            ColumnType ct = ColumnType.Unknown;
            if (columnName == "filename")
            {
                ct = ColumnType.Filename;
            }
            else if (columnName == "title")
            {
                ct = ColumnType.Title;
            }
            else if (columnName == "artist")
            {
                ct = ColumnType.Artist;
            }
            else if (columnName == "album")
            {
                ct = ColumnType.Album;
            }
            else if (columnName == "year")
            {
                ct = ColumnType.Year;
            }
            else if (columnName == "genre")
            {
                ct = ColumnType.Genre;
            }
            else if (columnName == "comment")
            {
                ct = ColumnType.Comment;
            }
            else if (columnName == "trackno")
            {
                ct = ColumnType.Trackno;
            }
            else if (columnName == "length")
            {
                ct = ColumnType.Length;
            }
            else if (columnName == "type")
            {
                ct = ColumnType.Type;
            }
            else if (columnName == "lastupd")
            {
                ct = ColumnType.Lastupd;
            }
            else if (columnName == "lastplay")
            {
                ct = ColumnType.Lastplay;
            }
            else if (columnName == "rating")
            {
                ct = ColumnType.Rating;
            }
            else if (columnName == "tuid2")
            {
                ct = ColumnType.Tuid2;
            }
            else if (columnName == "playCount")
            {
                ct = ColumnType.PlayCount;
            }
            else if (columnName == "fileTime")
            {
                ct = ColumnType.FileTime;
            }
            else if (columnName == "fileSize")
            {
                ct = ColumnType.FileSize;
            }
            else if (columnName == "bitRate")
            {
                ct = ColumnType.BitRate;
            }
            else if (columnName == "composer")
            {
                ct = ColumnType.Composer;
            }
            return ct;
        }
    }
}
