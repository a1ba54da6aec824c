/*
 * Callback signature that takes a setting key and value and returns a bool.
 */
namespace EvriNo
{
	public delegate bool SaveSettingDelegate(string key, string value);
}
