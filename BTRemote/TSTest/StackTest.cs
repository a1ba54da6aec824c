using System.Diagnostics;

namespace TSTest
{
    /// <summary>
    /// Probe loaded by ToshibaTest: the Toshiba stack is running when one of its processes is.
    /// </summary>
    public static class StackTest
    {
        public static bool IsToshibaActive()
        {
            return Process.GetProcessesByName("TosBtMng").Length > 0 || Process.GetProcessesByName("TosBtSrv").Length > 0;
        }
    }
}
