/*
 * Pairs an application name with its window handle. The constructor sets both values and the
 * properties only read them, so they stay fixed for the object's life.
 */
namespace WindowsControl 
{
    public class ApplicationInfo
    {
        private string appName;
        private int hwnd;


        public ApplicationInfo( string name, int handle)
        {
            appName = name;
            hwnd = handle;
        }

        public string ApplicationName
        {
            get
            {
                return appName;
            }
        }
        public int WindowHandle
        {
            get
            {
                return hwnd;
            }
        }

    }
}
