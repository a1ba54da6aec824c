using System;
using System.Collections.Generic;
using System.Drawing;

using EvriNo.RemoteProfiles;

namespace EvriNo
{
	/// <summary>
	/// Contract every plugin implements. The host calls the Bind methods to hand over its settings,
	/// translation and data-sink callbacks, and listens to the events for output.
	/// </summary>
	public interface IVectir
	{
		void Initialise();

        void ClosePlugin();

        void EnablePlugin();

        void DisablePlugin();

        PluginType TypeOfPlugin { get; }

        void ShowPluginDialog();

        string PluginName { get; }

		string Author { get; }

		DateTime ReleaseDate { get; }

		int PluginID { get; }

		Image Icon { get; }

		/// <summary>
		/// The host passes its setting store access in through these Bind calls. The plugin should
		/// keep the delegates it receives for later calls.
		/// </summary>
		void BindGetSettingDelegate(GetSettingDelegate getSettingDelegate);

		void BindSaveSettingDelegate(SaveSettingDelegate saveSettingDelegate);

		void BindDeleteSettingDelegate(DeleteSettingDelegate deleteSettingDelegate);

		void BindGetMessageTranslationDelegate(GetMessageTranslationDelegate getMessageTranslationDelegate);

		void BindRefreshDatasinkDelegate(RefreshDatasinkDelegate refreshDatasinkDelegate);

		#region Commands

		/// <summary>
		/// Commands the plugin offers, in groups, each identified by the commandID used in the Run
		/// methods.
		/// </summary>
		List<CommandGroup> CommandGroups { get; }

		/// <summary>
        /// Requests implementation of new command details for a command
        /// </summary>
        /// <param name="commandID">The id of the command as specified in the plugin definition</param>
        /// <returns>The new command details</returns>
        ExtendedCommand GetExtendedCommand(int commandID);

        /// <summary>
        /// Requests implementation of editing of an existing command (not validated by Vectir)
        /// </summary>
        /// <param name="commandID">The id of the command as specified in the plugin definition</param>
        /// <param name="existingCommand">The existing command to edit</param>
        /// <returns>The edited version of the command</returns>
        ExtendedCommand EditExtendedCommand(int commandID, ExtendedCommand existingCommand);

		/// <summary>
        /// Requests the implementation of whatever should happen when a standard command is executed
        /// </summary>
        /// <param name="commandID">The id of the command to execute as specified in the plugin definition</param>
        bool RunStandardCommand(int commandID);

        /// <summary>
        /// Requests the implementation of whatever should happen when an command is executed
        /// </summary>
        /// <param name="commandID">The id of the command to execute as specified in the plugin definition</param>
        /// <param name="payload">The properties of the command implementation represented by the command id</param>
        /// <returns>Whether the command was successfully executed</returns>
        bool RunExtendedCommand(int commandID, List<CommandPayload> payload);

		#endregion

		#region Plugin Events

		/// <summary>
		/// Events the plugin can raise, in groups.
		/// </summary>
		List<EventGroup> EventGroups { get; }

        event PluginEventHandler PluginEvent;

		event DataSourceEventHandler DataSourceEvent;

        event PluginLogEventHandler PluginLogEvent;

		#endregion

		#region Data Sources

		/// <summary>
		/// Sources push data to the host. Sinks receive data from the host through the Set methods,
		/// each addressed by dataID.
		/// </summary>
		List<DataGroup> DataSourceGroups { get; }

		List<DataGroup> DataSinkGroups { get; }
		
		bool RefreshDataSource(int dataID);

		/// <summary>
		/// Each Set method returns whether the plugin accepted data for that dataID.
		/// </summary>
		bool SetBooleanData(int dataID, bool data);
		
		bool SetIntegerData(int dataID, Int32 data);

		bool SetIntegerList(int dataID, List<Int32> data);

		bool SetStringData(int dataID, string data);

		bool SetStringList(int dataID, List<string> data);

		bool SetImageData(int dataID, Image data);

		bool SetObjectData(int dataID, object dataObj);

		#endregion

		/// <summary>
		/// Gives the plugin access to the host's remote profiles.
		/// </summary>
		void BindGetProfileNamesDelegate(RemoteProfile.GetProfileNamesDelegate dlgt);

		void BindGetProfileDelegate(RemoteProfile.GetProfileDelegate dlgt);

		void BindGetProfileDelegateL(RemoteProfile.GetProfileDelegateL dlgt);
    }
}
