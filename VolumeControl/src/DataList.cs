/*
 * Builds two shared lists of data groups: sources for values the plugin reports and sinks for
 * values it accepts. Each build method replaces its list with one unnamed group. That group holds
 * a master volume entry, plus a wave volume entry when vistaActive is false. Both getters return
 * null until the matching build method has run.
 */
using System;
using System.Collections.Generic;
using EvriNo;


namespace VolumeControl
{
    public class DataList
    {
        private static List<DataGroup> dataSourceGroups;
        private static List<DataGroup> dataSinkGroups;


        public static List<DataGroup> DataSourceGroups
        {
            get { return dataSourceGroups; }
        }

        public static void BuildDataSourceGroups(bool vistaActive)
        {
            dataSourceGroups = new List<DataGroup>();

            // The same DataID values appear in both the source and sink lists; the list that holds
            // an entry gives its direction, not the ID.
            List<DataDescriptor> dataList = new List<DataDescriptor>();

            dataList.Add(new DataDescriptor(DataID.MASTER_VOLUME, "Master Volume Source", "Updated whenever the Master volume changes. Range 0-100%", typeof(int)));

            if (!vistaActive) // kludge, we no longer have separate master and wave volume support so don't bother
            {
                dataList.Add(new DataDescriptor(DataID.WAVE_VOLUME, "Wave Volume Source", "Updated whenever the Wave volume changes. Range 0-100%", typeof(int)));
            }

            // One group with an empty name holds every source descriptor.
            DataGroup dataGroup = new DataGroup("", dataList);
            dataSourceGroups.Add(dataGroup);
        }

        //
        //  SINKS
        //
        public static List<DataGroup> DataSinkGroups
        {
            get { return dataSinkGroups; }
        }


        public static void BuildDataSinkGroups(bool vistaActive)
        {

            // Replaced on each call, so a rebuild with a different flag drops the old wave entry
            // or adds it.
            dataSinkGroups = new List<DataGroup>();

            List<DataDescriptor> dataList = new List<DataDescriptor>();

            dataList.Add(new DataDescriptor(DataID.MASTER_VOLUME, "Master Volume Sink", "Sets the Master volume. Range 0-100%", typeof(int)));

            if (!vistaActive) // kludge, we no longer have separate master and wave volume support so don't bother
            {
                dataList.Add(new DataDescriptor(DataID.WAVE_VOLUME, "Wave Volume Sink", "Sets the Wave volume. Range 0-100%", typeof(int)));
            }

            DataGroup dataGroup = new DataGroup("", dataList);
            dataSinkGroups.Add(dataGroup);
        }

    } // end of class
} // end of namespace
