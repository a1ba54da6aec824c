/*
 * Drives the master and wave volumes when the XP backend is chosen. It uses the Win32 mixer for
 * the master speaker line and the waveOut volume for wave. OpenMasterVolume must succeed first,
 * because it fills the handle, control IDs and raw range that every master operation converts
 * through. Changes the plugin makes set an active flag and store the new reading as the old value,
 * so the polling tick neither reads partway through them nor reports them. Changes made elsewhere
 * are picked up by the tick and sent through volumeEventDelegate.
 */
using System;
using System.Runtime.InteropServices;
using EvriNo;

namespace VolumeControl
{
    #region Win32 mixer structures (mmsystem.h, byte packed)

    /// <summary>
    /// Field order, byte packing and the fixed Unicode buffer sizes lay this out to match
    /// MIXERLINEW. cbStruct must hold Marshal.SizeOf before mixerGetLineInfoW is called.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct tagMIXERLINEW
    {
        public uint cbStruct;
        public uint dwDestination;
        public uint dwSource;
        public uint dwLineID;
        public uint fdwLine;
        public IntPtr dwUser;
        public uint dwComponentType;
        public uint cChannels;
        public uint cConnections;
        public uint cControls;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string szShortName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szName;
        public uint dwType;                 // Target
        public uint dwDeviceID;
        public ushort wMid;
        public ushort wPid;
        public uint vDriverVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szPname;
    }

    /// <summary>
    /// Filled by GetLineControl from unmanaged memory. dwMinimum and dwMaximum give the raw range
    /// that the master percentage maps onto.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct tagMIXERCONTROLW
    {
        public uint cbStruct;
        public uint dwControlID;
        public uint dwControlType;
        public uint fdwControl;
        public uint cMultipleItems;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string szShortName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szName;
        public uint dwMinimum;              // Bounds
        public uint dwMaximum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public uint[] dwReservedBounds;
        public uint cSteps;                 // Metrics
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public uint[] dwReservedMetrics;
    }

    /// <summary>
    /// Request block for mixerGetLineControlsW. With ONEBYTYPE the third field holds a control
    /// type, and pamxctrl must point to cControls * cbmxctrl bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct tagMIXERLINECONTROLSW
    {
        public uint cbStruct;
        public uint dwLineID;
        public uint dwControlType;          // union with dwControlID
        public uint cControls;
        public uint cbmxctrl;
        public IntPtr pamxctrl;
    }

    /// <summary>
    /// Says where a control value is read from or written to. hwndOwner is an IntPtr so that it
    /// fills the pointer-sized union slot.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct tMIXERCONTROLDETAILS
    {
        public uint cbStruct;
        public uint dwControlID;
        public uint cChannels;
        public IntPtr hwndOwner;            // union with cMultipleItems
        public uint cbDetails;
        public IntPtr paDetails;
    }

    #endregion Win32 mixer structures (mmsystem.h, byte packed)

    public partial class XPVolumeControl
    {
        private const int MMSYSERR_NOERROR = 0;
        private const uint MIXER_OBJECTF_HMIXER = 0x80000000;
        private const uint MIXER_GETLINEINFOF_COMPONENTTYPE = 0x3;
        private const uint MIXER_GETLINECONTROLSF_ONEBYTYPE = 0x2;
        private const uint MIXERLINE_COMPONENTTYPE_DST_SPEAKERS = 0x4;
        private const uint MIXERCONTROL_CONTROLTYPE_VOLUME = 0x50030001;
        private const uint MIXERCONTROL_CONTROLTYPE_MUTE = 0x20010002;

        /// <summary>
        /// Shared by every mixer call below and set by mixerOpen in OpenMasterVolume.
        /// </summary>
        private IntPtr mixerHand;           // Mixer handle (zero if not open)
        private uint volumeControlID;       // Master volume control
        /// <summary>
        /// Starting at uint.MaxValue keeps this apart from a real ID until a mute control is found.
        /// OpenMasterVolume leaves it there when the line has no mute control.
        /// </summary>
        private uint muteControlID = uint.MaxValue;     // Master mute control (none: an invalid ID)
        /// <summary>
        /// The raw bounds are read once, at open. Every percentage conversion in MasterLevel and
        /// AdjustMasterVolume goes through them.
        /// </summary>
        private uint volumeMinimum;         // Master volume range in raw system terms
        private uint volumeMaximum;
        private bool waveMuted;             // Wave has no mute control: muted by preset to 0
        /// <summary>
        /// Only meaningful while waveMuted is true.
        /// </summary>
        private int preMuteWaveVolume;      // Wave level restored by the second mute

        // Values outside 0 - 100 are dropped
        public virtual unsafe void PreSetVolume(VolumeChannel channel, int volume)
        {
            // Only presets are range-checked; step sizes are passed on unchecked.
            if (volume < 0 || volume > 100)
                return;
            if (channel == VolumeChannel.Master)
                AdjustMasterVolume(VolumeCommand.Preset, volume);
            else if (channel == VolumeChannel.Wave)
                SetWaveVolume(volume);
        }

        // Adjust volume down from device
        public virtual unsafe void AdjustVolumeDown(VolumeChannel channel, int stepSize)
        {
            if (channel == VolumeChannel.Master)
                AdjustMasterVolume(VolumeCommand.Decrease, stepSize);
            else if (channel == VolumeChannel.Wave)
                AdjustWaveDown(stepSize);
        }

        // Toggle mute: master by its mute control, wave by saving its level and setting 0
        public virtual unsafe void MuteVolume(VolumeChannel channel)
        {
            if (channel == VolumeChannel.Master)
                AdjustMasterVolume(VolumeCommand.Mute, 0);
            else if (channel == VolumeChannel.Wave)
            {
                // waveMuted changes only here. A preset or step taken while muted leaves it set,
                // and the next call then restores preMuteWaveVolume.
                if (waveMuted)
                    SetWaveVolume(preMuteWaveVolume);
                else
                {
                    // The level is saved before 0 is written, so the second call restores what was
                    // audible.
                    preMuteWaveVolume = ReadWaveVolume();
                    SetWaveVolume(0);
                }
                waveMuted = !waveMuted;
            }
        }

        // Open the mixer and find the speaker line's volume and mute controls
        unsafe bool OpenMasterVolume()
        {
            // The speaker destination is found by component type, and cbStruct must be set first
            // so the call accepts the structure.
            tagMIXERLINEW line = new tagMIXERLINEW();
            line.cbStruct = (uint)Marshal.SizeOf(line);
            line.dwComponentType = MIXERLINE_COMPONENTTYPE_DST_SPEAKERS;

            tagMIXERCONTROLW control;
            // The short-circuit order matters: the line-info call needs the open handle, and the
            // control lookup needs the line ID. A failure at any step logs a warning and returns
            // false.
            if (mixerOpen(out mixerHand, 0, 0, 0, 0) != MMSYSERR_NOERROR
                || mixerGetLineInfoW(mixerHand, ref line, MIXER_OBJECTF_HMIXER | MIXER_GETLINEINFOF_COMPONENTTYPE) != MMSYSERR_NOERROR
                || !GetLineControl(line.dwLineID, MIXERCONTROL_CONTROLTYPE_VOLUME, out control))
            {
                if (logMessageDlgt != null)
                    logMessageDlgt("Master volume mixer could not be opened", PluginLogCategory.Warning);
                return false;
            }
            volumeControlID = control.dwControlID;
            volumeMinimum = control.dwMinimum;
            volumeMaximum = control.dwMaximum;

            // A mute control is optional. Without one the volume still works, and muteControlID
            // keeps its initial value.
            if (GetLineControl(line.dwLineID, MIXERCONTROL_CONTROLTYPE_MUTE, out control))
                muteControlID = control.dwControlID;
            return true;
        }

        unsafe bool GetLineControl(uint lineID, uint controlType, out tagMIXERCONTROLW control)
        {
            // Set to a default so the out parameter has a value even when the lookup fails.
            control = new tagMIXERCONTROLW();
            tagMIXERLINECONTROLSW lineControls = new tagMIXERLINECONTROLSW();
            lineControls.cbStruct = (uint)Marshal.SizeOf(lineControls);
            lineControls.dwLineID = lineID;
            lineControls.dwControlType = controlType;
            lineControls.cControls = 1;
            lineControls.cbmxctrl = (uint)Marshal.SizeOf(control);
            // Unmanaged room for exactly one control, since cControls is 1. It is freed whether or
            // not the call succeeds.
            lineControls.pamxctrl = Marshal.AllocHGlobal((int)lineControls.cbmxctrl);

            int result = mixerGetLineControlsW(mixerHand, ref lineControls, MIXER_OBJECTF_HMIXER | MIXER_GETLINECONTROLSF_ONEBYTYPE);
            if (result == MMSYSERR_NOERROR)
                control = (tagMIXERCONTROLW)Marshal.PtrToStructure(lineControls.pamxctrl, typeof(tagMIXERCONTROLW));
            Marshal.FreeHGlobal(lineControls.pamxctrl);
            return result == MMSYSERR_NOERROR;
        }

        // Single value of a mixer control (0 if it can't be read)
        unsafe uint GetControlValue(uint controlID)
        {
            uint value = 0;
            // details carries the address of value, so the mixer fills it in place and the same
            // local is returned.
            tMIXERCONTROLDETAILS details = ControlDetails(controlID, &value);
            mixerGetControlDetailsW(mixerHand, ref details, MIXER_OBJECTF_HMIXER);
            return value;
        }

        unsafe void SetControlValue(uint controlID, uint value)
        {
            // Takes the address of the parameter copy, which stays valid for the whole synchronous
            // call.
            tMIXERCONTROLDETAILS details = ControlDetails(controlID, &value);
            mixerSetControlDetails(mixerHand, ref details, MIXER_OBJECTF_HMIXER);
        }

        /// <summary>
        /// The returned structure holds a raw pointer to the caller's local, so it must be used
        /// before that caller returns, as GetControlValue and SetControlValue do.
        /// </summary>
        unsafe tMIXERCONTROLDETAILS ControlDetails(uint controlID, uint* value)
        {
            tMIXERCONTROLDETAILS details = new tMIXERCONTROLDETAILS();
            details.cbStruct = (uint)Marshal.SizeOf(details);
            details.dwControlID = controlID;
            details.cChannels = 1;            // same value on all channels
            // One unsigned value per channel, matching the uint behind paDetails.
            details.cbDetails = sizeof(uint);
            details.paDetails = (IntPtr)value;
            return details;
        }

        // Master level as a percentage, rounded so that a preset percentage reads back the same
        int MasterLevel()
        {
            // Also refreshes masterVolumeRaw as a side effect.
            masterVolumeRaw = GetControlValue(volumeControlID);
            long range = (long)volumeMaximum - volumeMinimum;
            // Adding half the range before dividing rounds to the nearest percent. With a range of
            // 0 - 65535, raw 32767 gives (3276700 + 32767) / 65535 = 50. An empty or inverted
            // range gives 0.
            return range <= 0 ? 0 : (int)((((long)masterVolumeRaw - volumeMinimum) * 100 + range / 2) / range);
        }

        // Master volume as reported to the host: 0 while muted
        int ReadMasterVolume()
        {
            int level = MasterLevel();
            // A nonzero mute value reports 0 while the underlying level is kept, so unmuting
            // returns to it. percentMasterVolume caches the reported figure.
            percentMasterVolume = GetControlValue(muteControlID) != 0 ? 0 : level;
            return percentMasterVolume;
        }

        // Step, preset or mute the master volume; the new level is cached for the host
        unsafe void AdjustMasterVolume(VolumeCommand command, int value)
        {
            // Does nothing until the master line has been opened.
            if (!masterVolumeOpen)
                return;
            // While this flag is set, the polling tick skips the master read.
            masterAdjustActive = true;

            if (command == VolumeCommand.Mute)
                SetControlValue(muteControlID, GetControlValue(muteControlID) != 0 ? 0u : 1u);
            else
            {
                int percent = MasterLevel();
                // Steps clamp to 0 - 100. At 98, Increase by 4 gives 100; at 2, Decrease by 4
                // gives 0.
                if (command == VolumeCommand.Increase)
                    percent = Math.Min(percent + value, 100);
                else if (command == VolumeCommand.Decrease)
                    percent = Math.Max(percent - value, 0);
                else
                    percent = value;
                // Maps the percentage back onto the raw range in long arithmetic. With 0 - 65535,
                // 50 writes 3276750 / 100 = 32767, which MasterLevel reads back as 50.
                SetControlValue(volumeControlID, (uint)(volumeMinimum + (long)percent * (volumeMaximum - volumeMinimum) / 100));
            }

            // Storing the new reading as oldMasterVolume means the next tick sees no change, so no
            // event is sent for a change the host asked for.
            oldMasterVolume = ReadMasterVolume();
            masterAdjustActive = false;
        }

        // Wave level as a percentage of the 0 - 255 range PresetWaveVolume writes (left channel)
        int ReadWaveVolume()
        {
            waveOutGetVolume(IntPtr.Zero, out waveVolumeRaw);
            // Takes the low word (the left channel) and keeps its high byte, 0 - 255, rounding to
            // the nearest percent. A low word of 0x8000 gives 128, and (12800 + 127) / 255 = 50.
            percentWaveVolume = (int)((((waveVolumeRaw & 0xFFFF) >> 8) * 100 + 127) / 255);
            return percentWaveVolume;
        }

        void SetWaveVolume(int volPercent)
        {
            // Same pattern as the master: the tick skips wave while the flag is set, and the
            // read-back raw value becomes oldWaveVolume so this change isn't reported back.
            waveAdjustActive = true;
            PresetWaveVolume(volPercent);
            ReadWaveVolume();
            oldWaveVolume = waveVolumeRaw;
            waveAdjustActive = false;
        }

        void AdjustWaveUp(int stepSize)
        {
            // Clamped to 100 before SetWaveVolume, so at 98 with a step of 4 the target is 100.
            SetWaveVolume(Math.Min(ReadWaveVolume() + stepSize, 100));
        }

        void AdjustWaveDown(int stepSize)
        {
            // Clamped to 0, so at 2 with a step of 4 the target is 0.
            SetWaveVolume(Math.Max(ReadWaveVolume() - stepSize, 0));
        }

        // Poll the volumes and report changes (the first poll reports both)
        private void volumeMonitorTimer_Tick(object sender, EventArgs e)
        {
            // The master is polled only after a successful open, and never while
            // AdjustMasterVolume runs.
            if (masterVolumeOpen && !masterAdjustActive)
            {
                int masterVolume = ReadMasterVolume();
                // The master check compares reported percentages, so a raw change that rounds to
                // the same percent raises no event.
                if (!initialVolumesKnown || masterVolume != oldMasterVolume)
                {
                    oldMasterVolume = masterVolume;
                    volumeEventDelegate(new DataSourceEventArgs(DataID.MASTER_VOLUME, masterVolume));
                }
            }

            if (!waveAdjustActive)
            {
                int waveVolume = ReadWaveVolume();
                // The wave check compares raw values instead, so a raw change that leaves the
                // percentage the same still raises an event.
                if (!initialVolumesKnown || waveVolumeRaw != oldWaveVolume)
                {
                    oldWaveVolume = waveVolumeRaw;
                    volumeEventDelegate(new DataSourceEventArgs(DataID.WAVE_VOLUME, waveVolume));
                }
            }

            // Set only after both checks, so the first tick reports both channels even when
            // nothing has changed.
            initialVolumesKnown = true;
        }
    }
}
