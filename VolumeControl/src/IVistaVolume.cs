namespace VistaVolumeInterface
{
    /// <summary>
    /// The master volume control VistaVolumeControl loads from Plugins\System\VistaVolume.dll.
    /// Initialise returns 0 on success; volumes are 0-100.
    /// </summary>
    public interface IVistaVolume
    {
        int Initialise();
        int GetMasterVolume();
        void SetMasterVolume(int volume);
        void Close();
    }
}
