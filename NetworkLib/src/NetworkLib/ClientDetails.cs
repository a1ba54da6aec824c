namespace NetworkLib
{
    /// <summary>
    /// Who the connected phone says it is (its hello message).
    /// </summary>
    public class ClientDetails
    {
        public string DeviceName { get; set; }
        public string NetworkAddress { get; set; }
        public string MidletVersion { get; set; }
        // 1 alpha, 2 beta, 3 RC, 4 GA
        public int MidletReleaseType { get; set; }
        public string MIDPVersion { get; set; }
        public int ScreenWidthPortrait { get; set; }
        public int ScreenHeightPortrait { get; set; }
        public int ScreenWidthLandscape { get; set; }
        public int ScreenHeightLandscape { get; set; }
    }
}
