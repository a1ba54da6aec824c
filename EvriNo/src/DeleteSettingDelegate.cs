/*
 * Callback signature that takes a setting key and returns a bool.
 */
namespace EvriNo
{
	public delegate bool DeleteSettingDelegate(string key);
}
