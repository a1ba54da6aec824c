/*
 * Callback signature that maps a message key to a string.
 */
namespace EvriNo
{
	public delegate string GetMessageTranslationDelegate(string key);
}
