/*
 * Reports fixed OS flags: IsXPActive always returns true and IsVistaActive always returns false.
 */
namespace VolumeControl
{
    public class OSDetect
    {
        public static bool IsXPActive
        {
            get { return true; }
        }

        public static bool IsVistaActive
        {
            get { return false; }
        }
    }
}
