/*
 * Declares the numeric IDs of the plugin's data items. A static constructor builds two separate
 * group lists once: the sources the plugin reports (the Alt-Tab list and two clock formats) and
 * the sinks it accepts (the focused application). Each getter returns the same list instance on
 * every call.
 */
using System.Collections.Generic;
using EvriNo;

namespace WindowsControl
{
    public class DataID
    {
        /// <summary>
        /// 0 appears only in the sink list, while 100 to 102 are source IDs, so the source and sink
        /// lists share no ID.
        /// </summary>
        public const int FOCUSED_APP = 0;
         public const int ALT_TAB_LIST = 100;

         public const int SYSTEM_TIME_12H = 101;
         public const int SYSTEM_TIME_24H = 102;
        
    }

    /// <summary>
    /// A list of all available datasources and datasinks.
    /// </summary>
    public class DataList
    {
        private static List<DataGroup> dataSourceGroups;
        private static List<DataGroup> dataSinkGroups;

        #region constructors
        static DataList()
        {
            BuildDataSourceGroups();
            BuildDataSinkGroups();
        }
        #endregion

        #region DataSourceMethodsAndProperties

        public static List<DataGroup> DataSourceGroups
        {
            get
            {
                return dataSourceGroups;
            }
        }

        private static void BuildDataSourceGroups()
        {
            dataSourceGroups = new List<DataGroup>();

            List<DataDescriptor> appsGroup = new List<DataDescriptor>();
            // The declared type tells the host to expect a list of strings for this source, while
            // the time entries below each declare a single string.
            appsGroup.Add(new DataDescriptor(DataID.ALT_TAB_LIST, "Alt-Tab application list", "Lists all applications in the windows Alt-Tab menu", typeof(List<string>)));

            DataGroup grp = new DataGroup("Applications", appsGroup);
            dataSourceGroups.Add(grp);

            List<DataDescriptor> timeGroup = new List<DataDescriptor>();
            timeGroup.Add(new DataDescriptor(DataID.SYSTEM_TIME_12H, "System time 12hr", "Local system time in 12hr format - i.e. 3.05pm", typeof(string)));
            timeGroup.Add(new DataDescriptor(DataID.SYSTEM_TIME_24H, "System time 24hr", "Local system time in 24hr format - i.e. 15:05", typeof(string)));

            grp = new DataGroup("System", timeGroup);
            dataSourceGroups.Add(grp);

            
        }
        #endregion

        #region DataSinkMethodsAndProperties
        public static List<DataGroup> DataSinkGroups
        {
            get
            {
                return dataSinkGroups;
            }
        }

        private static void BuildDataSinkGroups()
        {
            dataSinkGroups = new List<DataGroup>();

            List<DataDescriptor> commonGroup = new List<DataDescriptor>();

           // String data for this ID arrives at the plugin's SetStringData, which passes it to the
           // controller together with the ID.
           commonGroup.Add(new DataDescriptor(DataID.FOCUSED_APP, "Focused application", "Sets the focused application", typeof(string)));


            DataGroup grp = new DataGroup("Applications", commonGroup);
            dataSinkGroups.Add(grp);


        }
        #endregion


    }
}
