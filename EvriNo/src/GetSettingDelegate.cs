/*
 * Callback signature that maps a setting key to a string value.
 */
namespace EvriNo
{
	public delegate string GetSettingDelegate(string key);
}
