using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using EvriNo;

namespace VolumeControl
{
    // Basic (minimal) implementation of volume control API on XP
    // No app level or recording volume control
    public partial class XPVolumeControl : IVolumeControl
    {
        private bool masterVolumeOpen;      // True if we can control master volume
        /// <summary>
        /// Set while this class changes master volume itself, so the tick doesn't report that
        /// change as a new external one.
        /// </summary>
        private bool masterAdjustActive;    // Guards against volume monitor driving adjust on tick
        private int oldMasterVolume;        // Last known master volume for volume monitor
        private uint oldWaveVolume;         // Last known wave volume for volume monitor
        /// <summary>
        /// Same guard for wave volume changes made by this class.
        /// </summary>
        private bool waveAdjustActive;      // Guards against volume monitor driving adjust on tick
        private System.Windows.Forms.Timer volumeMonitorTimer;    // Volume change event monitor
        private uint waveVolumeRaw;         // Wave volume in raw system terms
        private uint masterVolumeRaw;       // Master volume in raw system terms
        private int percentMasterVolume;    // Master volume as a percentage 
        private int percentWaveVolume;      // Wave volume as a percentage
        /// <summary>
        /// False until the raw volumes are first read; Initialise resets it so the first tick reads
        /// them again.
        /// </summary>
        private bool initialVolumesKnown;   // Need to query raw volumes?
        private VolumeEventDelegate volumeEventDelegate;    // Invoked when volume changes occur

        /// <summary>
        /// Passed in through the constructor; may be null.
        /// </summary>
        private LogMessageDelegate logMessageDlgt = null;

        #region Win32 interfaces

        /// <summary>
        /// winmm mixer calls return an MMRESULT code, where zero means success; callers should
        /// check it rather than GetLastError.
        /// </summary>
        [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern unsafe int mixerOpen(out IntPtr phmx, int uMxId, uint dwCallback, uint dwInstance, uint fdwOpen);

        [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern unsafe int mixerGetLineInfoW(IntPtr hmxobj,
            ref tagMIXERLINEW pmxl,
            uint fdwInfo);

        [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern unsafe int mixerGetLineControlsW(IntPtr hmxobj, ref tagMIXERLINECONTROLSW pmxlc, uint fdwControls);

        [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern unsafe int mixerGetControlDetailsW(IntPtr hmxobj,
            ref tMIXERCONTROLDETAILS pmxcd,
            uint fdwDetails);

        [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern unsafe int mixerClose(IntPtr phmx);

        [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern unsafe int mixerSetControlDetails(IntPtr hmxobj, ref tMIXERCONTROLDETAILS details, uint Flags);

        /// <summary>
        /// Volume packs left in the low word and right in the high word, each 0 to 0xFFFF. A null
        /// handle targets the default wave-out device.
        /// </summary>
        [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern unsafe uint waveOutSetVolume(IntPtr waveOutHand, uint Volume);

        [DllImport("winmm.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern unsafe uint waveOutGetVolume(IntPtr waveOutHand, out uint Volume);

        #endregion Win32 interfaces

        public XPVolumeControl(LogMessageDelegate logMessageDelegate) { logMessageDlgt = logMessageDelegate; }
        // Initialize control
        public virtual unsafe bool Initialise(VolumeEventDelegate pVolumeEventDelegate)
        {

            // Store event delegate so we can inform the host when volume changes
            volumeEventDelegate = pVolumeEventDelegate;

            // We aren't controlling wave volume now (we could be if volume control is on)
            waveAdjustActive = false;

            // Use the first output port (MODID_MOUT); a second Initialise closes the first one's mixer
            CloseMasterVolume();
            masterVolumeOpen = OpenMasterVolume();

            // We aren't controlling master volume now (we could be if volume control is on)
            masterAdjustActive = false;

            // Raw volume caches
            waveVolumeRaw = 0;
            // Zeroed along with the wave cache so no stale value from an earlier Initialise is
            // reported.
            masterVolumeRaw = 0;

            // Initial volumes are not known
            initialVolumesKnown = false;

            // Setup monitor timer (legacy API has no event support)
            //
            // Other hosts might want to implement volume automatically.  E.g. a computer speaker LCD board
            // could draw a volume bar and update on the fly.  Or, it could even control the system volume
            // with the encoder and automatically intercept system volume changes
            if (volumeMonitorTimer != null)
                volumeMonitorTimer.Dispose();
            volumeMonitorTimer = new System.Windows.Forms.Timer();
            // Polls every 300 ms. This is a Windows Forms timer, so ticks run on the thread that
            // started it and need a running message loop there.
            volumeMonitorTimer.Interval = 300;
            volumeMonitorTimer.Tick += new System.EventHandler(this.volumeMonitorTimer_Tick);

            // Turn on volume tracking
            volumeMonitorTimer.Start();

            // Returns true even when the mixer failed to open; masterVolumeOpen records that case
            // instead.
            return true;
        }

        // Handle preset command (from device)
        public virtual unsafe void PreSetVolumeCommand(VolumeChannel channel, List<CommandPayload> payload)
        {
            // First channel
            if (payload != null && payload.Count >= 1)
                PreSetVolume(channel, payload[0].IntegerData);
        }

        // Adjust volume up from device
        public virtual unsafe void AdjustVolumeUp(VolumeChannel channel, int stepSize)
        {
            // Any channel other than Master or Wave does nothing.
            if (channel == VolumeChannel.Master)
                AdjustMasterVolume(VolumeCommand.Increase, stepSize);
            else if (channel == VolumeChannel.Wave)
                AdjustWaveUp(stepSize);
        }

        // Get volume from device - deprecated
        public virtual unsafe int GetVolume(VolumeChannel channel)
        {
            // Always returns 0
            int volume = 0;

            // Callers should use the data source events for current levels.
            return volume;
        }

        /// <summary>
        /// The return value of ShowDialog is cast to bool, so the dialog has to return true or
        /// false and never null.
        /// </summary>
        private unsafe ExtendedCommand GetPresetVolumeCommand(ExtendedCommand existingCommand, VolumeChannel channel)
        {
            // Only an accepted dialog (true) produces a command. A cancel returns null, and the
            // host treats null as no command.
            const bool VECTIR_OK = true;

            // Create the dialog
            Vectir.ControlLib.Controls.PresetVolumeDialog dlg = new Vectir.ControlLib.Controls.PresetVolumeDialog();

            // Set channel
            string strChannel = "";
            if (channel == VolumeChannel.Master)
                strChannel = "Master";
            else if (channel == VolumeChannel.Wave)
                strChannel = "Wave";
            // An unknown channel gives the title " Preset Volume" with no channel name.
            dlg.Title = strChannel + " Preset Volume";

            // If we have an existing command setup the controls
            if ((existingCommand != null) && (existingCommand.Payload != null) && (existingCommand.Payload.Count >= 1))
            {
                // Set the initial volume value
                dlg.Volume = existingCommand.Payload[0].IntegerData;
            }

            // Show the dialog
            if ((bool)dlg.ShowDialog() == VECTIR_OK)
            {
                // Return a command with the new preset
                ExtendedCommand command = new ExtendedCommand();

                // Setup the payload
                List<CommandPayload> payload = new List<CommandPayload>(2);

                // First control value
                CommandPayload pl = new CommandPayload();
                // The percentage goes into payload index 0, which is the slot PreSetVolumeCommand
                // and the dialog set-up read back.
                pl.IntegerData = dlg.Volume;
                // The list is created with room for 2 items, but only one is added.
                payload.Insert(0, pl);

                // Store with command
                command.Payload = payload;

                // Generate the name using the preset
                command.Name = strChannel + " Preset - " + dlg.Volume.ToString() + "%";

                // Reflect that an existing command was updated
                if (existingCommand != null)
                    command.CommandUpdated = true;

                // Return the command to the host which will send it to the device
                return command;
            }
            else
                return null;
        }

        // Get preset volume command
        // The Vectir Host will call this function when the host requests the command
        // associated with the command ID.  It should return a populated command object
        // or NULL in the case of failure or if the command is invalid/deleted
        public virtual unsafe ExtendedCommand GetPresetVolumeCommand(VolumeChannel channel, ExtendedCommand existingCommand)
        {
            // Stays null for any channel other than Master or Wave, and the host reads null as
            // invalid.
            ExtendedCommand vectir_command = null;

            // The private overload takes its arguments in the reverse order from this public
            // method.
            if (channel == VolumeChannel.Master)
            {
                // Do channel 0 UI
                vectir_command = GetPresetVolumeCommand(existingCommand, VolumeChannel.Master);
            }
            else if (channel == VolumeChannel.Wave)
            {
                // Do channel 1 UI
                vectir_command = GetPresetVolumeCommand(existingCommand, VolumeChannel.Wave);
            }

            // Return the command to the host
            return vectir_command;
        }

        // Refresh the render function given the data ID
        public virtual unsafe void RefreshDataSource(int dataID)
        {
            // Create the new event args based on the data source ID
            DataSourceEventArgs eventArgs = null;

            // Unknown data IDs raise no event. Initialise must run first, because
            // volumeEventDelegate is set there.
            if (dataID == DataID.MASTER_VOLUME)
            {
                // This reports the cached percentage from the last poll, not a fresh reading.
                eventArgs = new DataSourceEventArgs(DataID.MASTER_VOLUME, percentMasterVolume);
            }
            else if (dataID == DataID.WAVE_VOLUME)
            {
                eventArgs = new DataSourceEventArgs(DataID.WAVE_VOLUME, percentWaveVolume);
            }

            // Invoke the delegate to have the host grab the data by calling us back
            if (eventArgs != null)
                volumeEventDelegate(eventArgs);

        }

        // Closing
        public virtual unsafe void Close()
        {
            // Stop the volume monitor
            volumeMonitorTimer.Stop();
            volumeMonitorTimer.Dispose();

            // Close master volume
            if (mixerHand != IntPtr.Zero)
                mixerClose(mixerHand);
        }

        #region Master volume control via legacy mixer interfaces (XP)

        /// <summary>
        /// The mixer handle itself is not cleared, so calling this twice passes a handle that was
        /// already closed.
        /// </summary>
        void CloseMasterVolume()
        {
            if (mixerHand != IntPtr.Zero)
                mixerClose(mixerHand);
        }
        #endregion Master volume control via legacy mixer interfaces (XP)

        /// <summary>
        /// volPercent should be 0 to 100. Larger values overflow the 0 to 255 byte after the mask
        /// and wrap to a low level. For example, 110 gives 280, which masks to 24.
        /// </summary>
        void PresetWaveVolume(int volPercent)
        {
            // Work out XP volume using 0 - 255 range - XP holds each channel in its own 16 bit word

            // Range of volTemp = 0 - 255
            int volTemp = volPercent * 255 / 100;

            // Mask and shift into the high byte of the channel word
            volTemp &= 0xFF;
            // For 50%, 50 * 255 / 100 = 127 = 0x7F, and shifting gives 0x7F00 for one channel.
            volTemp <<= 8;

            // At this point vol is at most 0xFF00, so its low byte is always zero.
            uint vol = (uint)volTemp;

            // Set both L and R at once
            waveOutSetVolume(IntPtr.Zero, ((vol & 0xFFFFFF00) << 16) | vol);
        }
    }

}
