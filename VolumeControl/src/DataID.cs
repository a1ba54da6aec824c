namespace VolumeControl
{
    /// <summary>
    /// A per-device enumeration of data sources reported back to host. Must match device profile 
    /// README for things to work!
    /// </summary> 
    public class DataID
    {
        /// <summary>
        /// These values go into DataSourceEventArgs in RefreshDataSource, so the device sees them
        /// as-is.
        /// </summary>
        public const int MASTER_VOLUME = 0;
        public const int WAVE_VOLUME = 1;
    }
}
