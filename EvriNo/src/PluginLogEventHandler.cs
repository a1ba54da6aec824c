/*
 * Signature for handlers that receive PluginLogEventArgs log entries.
 */
namespace EvriNo
{
    public delegate void PluginLogEventHandler(object sender, PluginLogEventArgs e);
}
