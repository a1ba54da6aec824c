namespace EvriNo
{
	public enum PluginType
	{
        /// <summary>
        /// When the plugin is running, the application is running
        /// </summary>
        Application,

        /// <summary>
        /// The plugin is running in the background mostly, with a message handler for Windows
        /// </summary>
        System,

        /// <summary>
        /// The plugin is hardware focussed and allows for hardware communication.
        /// </summary>
        Hardware,

        /// <summary>
        /// Does not fit into any other catergory
        /// </summary>
        Other
	}

	/// <summary>
	/// Distinguishes general events from remote profile events.
	/// </summary>
	public enum PluginEventType
	{
		Standard,
		RemoteProfile
    }

	/// <summary>
	/// Severity attached to a plugin log message.
	/// </summary>
	public enum PluginLogCategory
	{
		General,
		Warning,
		Error
    }
}
