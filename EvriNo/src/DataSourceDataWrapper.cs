/*
 * Wraps one value for ControlDescriptor.SetData together with the ID it belongs to and a Type tag.
 * Each constructor fills exactly one payload property and records its type in DataType, leaving
 * every other payload at its default. Readers choose which property to read from that tag;
 * ProfileDialog.SetData does this, while ProgressBarDescriptor.SetData reads IntegerData directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace EvriNo
{
    public class DataSourceDataWrapper
    {
        public DataSourceDataWrapper(int dataID, bool data)
        {
            DataID = dataID;
            BooleanData = data;
            DataType = typeof(bool);
        }

        public DataSourceDataWrapper(int dataID, int data)
        {
            DataID = dataID;
            IntegerData = data;
            DataType = typeof(int);
        }

        public DataSourceDataWrapper(int dataID, List<int> data)
        {
            DataID = dataID;
            IntegerList = data;
            DataType = typeof(List<int>);
        }

        public DataSourceDataWrapper(int dataID, string data)
        {
            DataID = dataID;
            StringData = data;
            DataType = typeof(string);
        }

        public DataSourceDataWrapper(int dataID, List<string> data)
        {
            DataID = dataID;
            StringList = data;
            DataType = typeof(List<string>);
        }

        public DataSourceDataWrapper(int dataID, Image data)
        {
            DataID = dataID;
            ImageData = data;
            DataType = typeof(Image);
        }

        /// <summary>
        /// Used when the argument's static type is object. DataType is then the runtime type and
        /// the value goes only to ObjectData, so a boxed 5 gives DataType int and ObjectData 5 but
        /// leaves IntegerData at 0. A null argument throws when GetType is called.
        /// </summary>
        public DataSourceDataWrapper(int dataID, object data)
        {
            DataID = dataID;
            ObjectData = data;
            DataType = data.GetType();
        }

        public bool BooleanData { get; set; }
        public int IntegerData { get; set; }
        public List<int> IntegerList { get; set; }
        public string StringData { get; set; }
        public List<string> StringList { get; set; }
        public Image ImageData { get; set; }
        /// <summary>
        /// No constructor sets this, RemoteProfileName or PluginID. They stay false, null and 0
        /// until a caller assigns them.
        /// </summary>
        public bool RemoteProfileDataSource { get; set; }
        public string RemoteProfileName { get; set; }
        public object ObjectData { get; set; }
        public Type DataType { get; set; }
        public int DataID { get; set; }
        public int PluginID { get; set; }
    }
}
