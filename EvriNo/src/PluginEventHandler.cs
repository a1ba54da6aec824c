/*
 * Signature for handlers of plugin events that carry PluginEventArgs.
 */
namespace EvriNo
{
	public delegate void PluginEventHandler(object sender, PluginEventArgs e);
}
