/*
 * Reports whether the helper assembly TSTest.dll says its stack is active. It loads that file from
 * the Plugins\Hardware folder beside the running executable and calls StackTest.IsToshibaActive
 * through reflection. A missing file, type or method, or any exception, gives false.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Reflection;

namespace Bluetooth.Toshiba
{
    public class ToshibaTest
    {
        public static bool IsToshibaActive()
        {
            // check using TSTest.dll
            string binPath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string testdllPath = binPath + "\\Plugins\\Hardware\\TSTest.dll";
            bool testResult = false;
            if (File.Exists(testdllPath))
            {
                try
                {
                    Assembly testAssembly = Assembly.LoadFile(testdllPath);
                    Type testClass = testAssembly.GetType("TSTest.StackTest");
                    MethodInfo toshibaActive = null;
                    if (testClass != null)
                    {
                        toshibaActive = testClass.GetMethod("IsToshibaActive");
                    }
                    if (toshibaActive != null)
                    {
                        // Invoked with no instance and no arguments, so the method must be static;
                        // a non-bool result throws and is caught as false.
                        testResult = (bool)toshibaActive.Invoke(null, null);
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
