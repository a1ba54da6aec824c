using System.Collections.Generic;
using System.Runtime.InteropServices;
using EvriNo;

namespace VolumeControl
{
#region Interop Callbacks
	/// <summary>
	/// Callback to deal with notification of volume changes in windows
	/// </summary>
    public delegate void VolumeEventDelegate(DataSourceEventArgs evArgs);
	#endregion

	/// <summary>
	/// The description of the type of volume change in the windows mixer
	/// </summary>
	public enum VolumeCommand
	{
		/// <summary>
		/// The explicit values fix each command's number, so reordering or inserting members must
		/// not change them.
		/// </summary>
		Increase = 0,
		Decrease = 1,
		Preset = 2,
		Mute = 3,
	}
	/// <summary>
	/// Numbering starts at zero with Master and runs to LineIn.
	/// </summary>
	public enum VolumeChannel
	{
		Master = 0,
		Wave = 1,
		SwSynth = 2,
		CDPlayer = 3,
		LineIn = 4
	}
    public delegate void LogMessageDelegate(string mssg, PluginLogCategory category);

	public interface IVolumeControl
	{
        /// <summary>
        /// The U1 marshalling makes the result a one-byte boolean when this contract is used across
        /// interop, so an implementation must return through that layout.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool Initialise(VolumeEventDelegate pVolumeEventDelegate);
		void PreSetVolume(VolumeChannel channel, int volume);
		void PreSetVolumeCommand(VolumeChannel channel, List<CommandPayload> payload);
		void AdjustVolumeUp(VolumeChannel channel, int stepSize);
		void AdjustVolumeDown(VolumeChannel channel, int stepSize);
		void MuteVolume(VolumeChannel channel);
		int GetVolume(VolumeChannel channel);
		ExtendedCommand GetPresetVolumeCommand(VolumeChannel channel, ExtendedCommand existingCommand);
        void RefreshDataSource(int dataID);
		void Close();
	}
}
