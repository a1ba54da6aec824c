/*
 * Adds one extended command to the host: ID 0 moves the mouse cursor to a stored X and Y.
 * EditExtendedCommand shows SetCursorPosDialog, prefilled from an existing command, and packs the
 * chosen coordinates into a two-entry payload. RunExtendedCommand later reads that payload back in
 * the same order and passes it to MouseControl.SetCursorPosition. The remaining interface members
 * are empty or return fixed values: no events, data sources, sinks or settings.
 */
namespace Mouse {
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Resources;
	using EvriNo;
	using EvriNo.RemoteProfiles;
	using BTRemote.Mouse;

	/// <summary>
	/// System plugin with a single extended command, ID 0 ("Set cursor position"), edited with
	/// SetCursorPosDialog; the payload holds X and Y.
	/// </summary>
	public class MousePlugin : global::EvriNo.IVectir
	{
		public MousePlugin()
		{
		}

		#region IVectir Members

		public virtual void Initialise()
		{
		}

		public virtual void ClosePlugin()
		{
		}

		public virtual void EnablePlugin()
		{
		}

		public virtual void DisablePlugin()
		{
		}

		public virtual global::EvriNo.PluginType TypeOfPlugin
		{
			get { return global::EvriNo.PluginType.System; }
		}

		public virtual string PluginName
		{
			get { return "Mouse"; }
		}

		public virtual string Author
		{
			get { return "Zenrimex Technology"; }
		}

		public virtual DateTime ReleaseDate
		{
			get { return new DateTime(); }
		}

		public virtual int PluginID
		{
			get { return 20003; }
		}

		public virtual System.Drawing.Image Icon
		{
			get
			{
				// A new ResourceManager is made on each read, and the icon is looked up by name in
				// the Mouse.ResourceImg resources.
				return (System.Drawing.Image)new ResourceManager("Mouse.ResourceImg", Assembly.GetExecutingAssembly()).GetObject("icon-16x16");
			}
		}

		public virtual void ShowPluginDialog()
		{
		}

		public virtual void BindGetSettingDelegate(GetSettingDelegate getSettingDelegate)
		{
		}

		public virtual void BindSaveSettingDelegate(SaveSettingDelegate saveSettingDelegate)
		{
		}

		public virtual void BindDeleteSettingDelegate(DeleteSettingDelegate deleteSettingDelegate)
		{
		}

		public virtual void BindGetMessageTranslationDelegate(GetMessageTranslationDelegate getMessageTranslationDelegate)
		{
		}

		public virtual void BindRefreshDatasinkDelegate(RefreshDatasinkDelegate refreshDatasinkDelegate)
		{
		}

		public virtual List<global::EvriNo.CommandGroup> CommandGroups
		{
			get
			{
				List<global::EvriNo.CommandDescriptor> commandList = new List<global::EvriNo.CommandDescriptor>();
				// ID 0 here is the only ID that EditExtendedCommand and RunExtendedCommand accept.
				commandList.Add(new global::EvriNo.CommandDescriptor(0, "Set cursor position", "Moves the cursor to a position on the primary monitor", CommandType.Extended, 300));

				List<global::EvriNo.CommandGroup> commandGroups = new List<global::EvriNo.CommandGroup>();
				// A single group with an empty name holds the command.
				commandGroups.Add(new CommandGroup("", commandList));
				return commandGroups;
			}
		}

		public virtual ExtendedCommand GetExtendedCommand(int commandID)
		{
			// Creating a command is the edit path with nothing to prefill.
			return EditExtendedCommand(commandID, null);
		}

		public virtual ExtendedCommand EditExtendedCommand(int commandID, ExtendedCommand existingCommand)
		{
			if (commandID != 0)
				return null;

			SetCursorPosDialog dlg = new SetCursorPosDialog();
			// The dialog is prefilled only from a payload of exactly two entries; otherwise it
			// opens with its own defaults.
			if (existingCommand != null && existingCommand.Payload != null && existingCommand.Payload.Count == 2)
			{
				dlg.XLocation = existingCommand.Payload[0].IntegerData;
				dlg.YLocation = existingCommand.Payload[1].IntegerData;
			}

			// Any result other than true from ShowDialog returns null, and no command is built.
			if (dlg.ShowDialog() != true)
				return null;

			ExtendedCommand command = new ExtendedCommand();
			// Payload order is X then Y, the order RunExtendedCommand reads. For example, X 100
			// and Y 200 give the name "Set cursor position - 100, 200".
			command.Payload = new List<CommandPayload>(2);
			command.Payload.Add(new CommandPayload() { IntegerData = dlg.XLocation });
			command.Payload.Add(new CommandPayload() { IntegerData = dlg.YLocation });
			command.Name = "Set cursor position - " + dlg.XLocation + ", " + dlg.YLocation;

			// The result is marked as an update only when an existing command was edited.
			if (existingCommand != null)
				command.CommandUpdated = true;

			return command;
		}

		public virtual bool RunStandardCommand(int commandID)
		{
			// No standard commands exist, so any ID reports success without acting.
			return true;
		}

		public virtual bool RunExtendedCommand(int commandID, List<global::EvriNo.CommandPayload> payload)
		{
			if (commandID != 0)
				return false;

			// Needs at least two payload entries; with fewer, indexing the list throws.
			MouseControl.SetCursorPosition(payload[0].IntegerData, payload[1].IntegerData);
			return true;
		}

		public virtual List<global::EvriNo.EventGroup> EventGroups
		{
			get { return null; }
		}

		public virtual event PluginEventHandler PluginEvent;

		public virtual event DataSourceEventHandler DataSourceEvent;

		public virtual event PluginLogEventHandler PluginLogEvent;

		public virtual List<global::EvriNo.DataGroup> DataSourceGroups
		{
			get { return null; }
		}

		public virtual List<global::EvriNo.DataGroup> DataSinkGroups
		{
			get { return null; }
		}

		public virtual bool RefreshDataSource(int dataID)
		{
			return true;
		}

		public virtual bool SetBooleanData(int dataID, bool data)
		{
			return true;
		}

		public virtual bool SetIntegerData(int dataID, int data)
		{
			return true;
		}

		public virtual bool SetIntegerList(int dataID, List<global::System.Int32> data)
		{
			return true;
		}

		public virtual bool SetStringData(int dataID, string data)
		{
			return true;
		}

		public virtual bool SetStringList(int dataID, List<global::System.String> data)
		{
			return true;
		}

		public virtual bool SetImageData(int dataID, System.Drawing.Image data)
		{
			// Image data is the one setter that reports false; the others report true and store
			// nothing.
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
	}
}
