/*
 * Enum types used by remote profile controls and menus; the MIDP enums describe fonts, and
 * DataSourceTextMode chooses how TextBoxDescriptor.SetData combines new data with its default
 * text.
 */
using System;


namespace EvriNo.RemoteProfiles
{
	#region Enums

    [Serializable]
	public enum RemoteProfileType
	{
		Custom,
		Desktop
    }

    /// <summary>
    /// Overwrite replaces the text, Append puts the data after the default text and Prefix puts it
    /// before; TextBoxDescriptor.SetData also falls back to Overwrite for values that match no
    /// member.
    /// </summary>
    public enum DataSourceTextMode
    {
        Overwrite,
        Append,
        Prefix
    }

	public enum DialogType
	{
		Help,
		TextEntry,
		TextView
    }

    [Serializable]
    public enum MIDPFontFace
    {
        Proportional,
        Monospace,
        System
    }

    [Serializable]
    public enum MIDPFontSize
    {
        Small,
        Medium,
        Large
    }

    [Serializable]
    public enum MIDPFontStyle 
    {
        Plain,
        Italic, 
        Underlined,
        ItalicUnderlined
    }

    [Serializable]
    public enum MIDPFontWeight
    {
        Normal,
        Bold
    }

	public enum MenuOutputType
	{
		None,
		Command,
		Databinding,
		SubMenu,
		// How the phone lays out a list (NetworkLib.MenuBrowser)
		MenuSelection,
		MenuList,
		MenuPagedList,
		Undefined
    }

	public enum MenuType
	{
		Fixed,
		Databound,
		FileBrowser
    }

    [Serializable]
    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }

    [Serializable]
    public enum TextBoxWrapping
    {
        AutoScroll,
        Wrap,
        NoWrap
    }

	#endregion
}
