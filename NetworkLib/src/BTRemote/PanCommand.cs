/*
 * Defines four pan directions with fixed numeric codes, left 0 through down 3.
 */
namespace BTRemote
{
    public enum PanCommand
    {
        PanDown = 3,
        PanUp = 2,
        PanRight = 1,
        PanLeft = 0
    }
}
