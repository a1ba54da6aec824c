/*
 * Lists five remote profile event kinds: Key, Menu, KeyReleased, Profile and ContextMenu.
 */
namespace EvriNo
{
    public enum RemoteProfileEventType
    {
        Key,
        Menu,
        KeyReleased,
        Profile,
        ContextMenu
    }
}
