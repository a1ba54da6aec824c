/*
 * Names four file-type choices for context menu entries, ending with Custom.
 */
namespace EvriNo
{
    public enum ContextMenuFileTypes
    {
        AllFilesAndFolders,
        Folders,
        MediaFiles,
        Custom
    }
}
