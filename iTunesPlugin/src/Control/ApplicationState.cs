/*
 * Declares two enums: four application lifecycle states and five playlist preview sources.
 */
namespace iTunesPlugin.Control
{
    public enum ApplicationState { Closed, Opening, Open, Closing }

    public enum PlaylistPreviewSource { Playlist, Album, Artist, Genre, Composer }
}
