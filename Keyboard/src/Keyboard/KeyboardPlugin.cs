namespace Keyboard {
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Reflection;
	using System.Resources;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;
	using EvriNo;
	using EvriNo.RemoteProfiles;

	/// <summary>
	/// System plugin that exposes a single extended command, ID 0 ("Keyboard macro"), and hands all
	/// of its work to KeyboardController.
	/// </summary>
	public class KeyboardPlugin : global::EvriNo.IVectir
	{
		private GetSettingDelegate getSettingDelegate;
		private SaveSettingDelegate saveSettingDelegate;
		private DeleteSettingDelegate deleteSettingDelegate;
		private GetMessageTranslationDelegate getTranslationDelegate;

		private KeyboardController keyboardController;

		public KeyboardPlugin()
		{
			//The constructor is called at startup.
			//Do not perform any processing here
			//use the Initialise method instead.

		}

		#region IVectir Members

		// This method is executed when the plugin is first loaded
		public virtual void Initialise()
		{
			// Created here, not in the constructor, so the host's loading order decides when it
			// exists; GetExtendedCommand and RunExtendedCommand need it.
			keyboardController = new KeyboardController();
			// Controller log messages are sent to the host through PluginLogEvent.
			keyboardController.BindLogDelegate(new KeyboardController.ControllerLogDelegate(LogPluginMessage));

		}

		// This method is executed when the host application is shut down
		public virtual void ClosePlugin()
		{
		}

		// This method is executed when the plugin is enabled
		public virtual void EnablePlugin()
		{
		}

		// This method is executed when the plugin is disabled
		public virtual void DisablePlugin()
		{
		}

		public virtual global::EvriNo.PluginType TypeOfPlugin
		{
			// Return the type of plugin, Input, Output or Mapping.
			get { return global::EvriNo.PluginType.System; }
		}

		public virtual string PluginName
		{
			// Return the name of the plugin
			get { return "Keyboard"; }
		}

		public virtual string Author
		{
			// Return the plugin author
			get { return "Zenrimex Technology"; }
		}

		public virtual DateTime ReleaseDate
		{
			// Return the release date of the plugin, used to determine if a plugin should be upgraded.
			get { return new DateTime(); }
		}

		/// <summary>
		/// 20001 lies inside the stated valid range of 20000 to 65535.
		/// </summary>
		public virtual int PluginID
		{
			// ID Needed to send commands to other plugins, leave as 0 if commands will never be sent to this plugin.
			// Valid ID's between 20000 and 65535.
			get { return 20001; }
		}

		public virtual System.Drawing.Image Icon
		{
			get
			{
				// Plugin Icon if applicable
                return (System.Drawing.Image)new ResourceManager("Keyboard.ResourceImg", Assembly.GetExecutingAssembly()).GetObject("icon-16x16");
			}
		}

		public virtual void ShowPluginDialog()
		{
            (new KeyboardPluginDialog()).ShowDialog();
		}

		public virtual void BindGetSettingDelegate(GetSettingDelegate getSettingDelegate)
		{
			this.getSettingDelegate = getSettingDelegate;
		}

		public virtual void BindSaveSettingDelegate(SaveSettingDelegate saveSettingDelegate)
		{
			this.saveSettingDelegate = saveSettingDelegate;
		}

		public virtual void BindDeleteSettingDelegate(DeleteSettingDelegate deleteSettingDelegate)
		{
			this.deleteSettingDelegate = deleteSettingDelegate;
		}

		public virtual void BindGetMessageTranslationDelegate(GetMessageTranslationDelegate getMessageTranslationDelegate)
		{
			getTranslationDelegate = getMessageTranslationDelegate;
		}

		public virtual void BindRefreshDatasinkDelegate(RefreshDatasinkDelegate refreshDatasinkDelegate)
		{
		}

		public virtual System.Collections.Generic.List<global::EvriNo.CommandGroup> CommandGroups
		{
			get
			{
                // A single group with an empty name that holds the only command.
                System.Collections.Generic.List<global::EvriNo.CommandGroup> commandGroups = new System.Collections.Generic.List<global::EvriNo.CommandGroup>(0);

                System.Collections.Generic.List<global::EvriNo.CommandDescriptor> commandList = new List<global::EvriNo.CommandDescriptor>();
				// ID 0 must match the checks in GetExtendedCommand, EditExtendedCommand and
				// RunExtendedCommand; 300 is passed through to the host as given.
				commandList.Add(new global::EvriNo.CommandDescriptor(0, "Keyboard macro", "Creates a keyboard macro", CommandType.Extended, 300));

				CommandGroup commandGroup = new CommandGroup("", commandList);

				commandGroups.Add(commandGroup);
				
				return commandGroups;
			}
		}

		public virtual ExtendedCommand GetExtendedCommand(int commandID)
		{
			if (commandID == 0)
				return keyboardController.GetKeyboardCommand(null);
			// Any ID other than 0 returns null, which means no command.
			return null;
		}

		public virtual ExtendedCommand EditExtendedCommand(int commandID, ExtendedCommand existingCommand)
		{
			if (commandID == 0)
                return keyboardController.GetKeyboardCommand(existingCommand);
			return null;
		}

		public virtual bool RunStandardCommand(int commandID)
		{
			// There are no standard commands, so this reports success without doing anything.
			return true;
		}

		public virtual bool RunExtendedCommand(int commandID, System.Collections.Generic.List<global::EvriNo.CommandPayload> payload)
		{
			if (commandID == 0)
			{
				// The payload is passed through unchecked; true is returned whatever the
				// controller does with it.
				keyboardController.RunCommand(payload);
				return true;
			}
			else
			{
				// Returning false tells the host that no command has this ID.
				return false;
			}
		}

		public virtual System.Collections.Generic.List<global::EvriNo.EventGroup> EventGroups
		{
			get
			{
				//No Events
				return null;
			}
		}

		public virtual event PluginEventHandler PluginEvent;

		protected virtual void raise_PluginEvent(object sender, PluginEventArgs e) {
			// The handler is copied first so that another thread unsubscribing between the null
			// check and the call cannot cause a null call.
			var handler = this.PluginEvent;
			if (handler != null) {
				handler(sender, e);
			}
		}

		public virtual event DataSourceEventHandler DataSourceEvent;

		protected virtual void raise_DataSourceEvent(object sender, DataSourceEventArgs e) {
			var handler = this.DataSourceEvent;
			if (handler != null) {
				handler(sender, e);
			}
		}

		public virtual event PluginLogEventHandler PluginLogEvent;

		protected virtual void raise_PluginLogEvent(object sender, PluginLogEventArgs e) {
			var handler = this.PluginLogEvent;
			if (handler != null) {
				handler(sender, e);
			}
		}

		public virtual System.Collections.Generic.List<global::EvriNo.DataGroup> DataSourceGroups
		{
			get {
				return null;
			}
		}

		public virtual System.Collections.Generic.List<global::EvriNo.DataGroup> DataSinkGroups
		{
			get {
				return null;
			}
		}

		/// <summary>
		/// This method is executed when the configured datasource value needs to be refreshed.
		/// </summary>
		/// <param name="dataID"></param>
		/// <returns></returns>
		public virtual bool RefreshDataSource(int dataID)
		{
			return true;
		}

		/// <summary>
		/// The host application uses this method to set a sink boolean
		/// </summary>
		/// <param name="dataID">The ID representing the data</param>
		/// <param name="data">The actual data</param>
		/// <returns>Success</returns>
		public virtual bool SetBooleanData(int dataID, bool data)
		{
			return true;
		}

		/// <summary>
		/// The host application uses this method to set a sink integer
		/// </summary>
		/// <param name="dataID">The ID representing the data</param>
		/// <param name="data">The actual data</param>
		/// <returns>Success</returns>
		public virtual bool SetIntegerData(int dataID, int data)
		{
			return true;
		}

		public virtual bool SetIntegerList(int dataID, System.Collections.Generic.List<global::System.Int32> data)
		{
			return true;
		}

		public virtual bool SetStringData(int dataID, string data)
		{
			return true;
		}

		public virtual bool SetStringList(int dataID, System.Collections.Generic.List<global::System.String> data)
		{
			return true;
		}

		public virtual bool SetImageData(int dataID, System.Drawing.Image data)
		{
			// Image data is the only sink type that reports failure; every other setter accepts
			// and ignores its input.
			return false;
		}

		public virtual bool SetObjectData(int dataID, object dataObj)
		{
			return true;
		}

		public virtual void BindGetProfileNamesDelegate(RemoteProfile.GetProfileNamesDelegate dlgt)
		{
		}

		public virtual void BindGetProfileDelegate(RemoteProfile.GetProfileDelegate dlgt)
		{
		}

		public virtual void BindGetProfileDelegateL(RemoteProfile.GetProfileDelegateL dlgt)
		{
		}

		#endregion

		private void LogPluginMessage(string mssg, PluginLogCategory category)
		{
			PluginLogEventArgs eventArgs = new PluginLogEventArgs(mssg, category);
			raise_PluginLogEvent(this, eventArgs);
		}
	}
}
