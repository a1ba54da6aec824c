using System.Diagnostics;

namespace BSTest
{
    /// <summary>
    /// Probe loaded by BlueSoleilTest: the BlueSoleil stack is running when one of its processes is.
    /// </summary>
    public static class StackTest
    {
        public static bool IsBlueSoleilActive()
        {
            return Process.GetProcessesByName("BlueSoleil").Length > 0 || Process.GetProcessesByName("BTNtService").Length > 0;
        }
    }
}
