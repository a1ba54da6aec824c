namespace EvriNo
{
	#region Enums

    /// <summary>
    /// This type will enable us to do different things when things are run, setup etc.
    /// standard command types return a single command id
    /// extended return an  extended command (with params)
    /// menu commands return a command that has a menu
    /// </summary>
    public enum CommandType
    {
        /// <summary>
        /// A normal command with an associated id
        /// </summary>
        Standard,

        /// <summary>
        /// A command with associative data (with params editor)
        /// </summary>
        Extended,

        /// <summary>
        /// A command that when selected shows a sub menu (e.g. skins, ...)
        /// </summary>
        Menu
    }

    /// <summary>
    /// The type of command that the context menu can execute.
    /// determines what the plugin does when the command of this context menu item is selected
    /// </summary>
    public enum ContextMenuCommandType
    {
        /// <summary>
        /// The context menu command type is not defined
        /// </summary>
        Undefined,

        /// <summary>
        /// The context menu command type is Open
        /// </summary>
        Open,

        /// <summary>
        /// The context menu command type is Copy
        /// </summary>
        Copy,

        /// <summary>
        /// The context menu command type is Cut
        /// </summary>
        Cut,

        /// <summary>
        /// The context menu command type is Paste
        /// </summary>
        Paste,

        /// <summary>
        /// The context menu command type is Delete
        /// </summary>
        Delete
    }


	#endregion
}
