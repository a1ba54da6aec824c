namespace VolumeControl
{
    /// <summary>
    /// A per-device enumeration of commands. Should match device profile README
    /// for max interoperability!
    /// </summary> 
    public class CommandID
    {
        /// <summary>
        /// These IDs must agree with the device profile. Master commands use 0x0 to 0x3.
        /// </summary>
        public const int MASTER_VOLUME_UP = 0x0;
        public const int MASTER_VOLUME_DOWN = 0x1;
        public const int MASTER_VOLUME_MUTE = 0x2;
        public const int MASTER_VOLUME_PRESET = 0x3;
        /// <summary>
        /// Wave commands start at 0x64, which is 100. Each one is its master counterpart plus 0x64,
        /// for example UP 0x0 becomes 0x64.
        /// </summary>
        public const int WAVE_VOLUME_UP = 0x64;
        public const int WAVE_VOLUME_DOWN = 0x65;
        public const int WAVE_VOLUME_MUTE = 0x66;
        public const int WAVE_VOLUME_PRESET = 0x67;
    }

}
