/*
 * Reports whether the helper assembly BSTest.dll says its stack is active. It loads that file from
 * the Plugins\Hardware folder beside the running executable and calls StackTest.IsBlueSoleilActive
 * through reflection. A missing file, type or method, or any exception, gives false.
 */
using System;
using System.IO;
using System.Reflection;

namespace Bluetooth.BlueSoleil
{
    public class BlueSoleilTest
    {
        public static bool IsBlueSoleilActive()
        {
            // check through BSTest.dll
            string binPath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string testdllPath = binPath + "\\Plugins\\Hardware\\BSTest.dll";
            bool testResult = false;
            if (File.Exists(testdllPath))
            {
                try
                {
                    Assembly testAssembly = Assembly.LoadFile(testdllPath);
                    Type testClass = testAssembly.GetType("BSTest.StackTest");
                    MethodInfo blueSoleilActive = null;
                    if (testClass != null)
                    {
                        blueSoleilActive = testClass.GetMethod("IsBlueSoleilActive");
                    }
                    if (blueSoleilActive != null)
                    {
                        // Invoked with no instance and no arguments, so the method must be static;
                        // a non-bool result throws and is caught as false.
                        testResult = (bool)blueSoleilActive.Invoke(null, null);
                    }
                }
                catch (Exception)
                {
                    testResult = false;
                }
            }
            return testResult;
        }
    }
}
