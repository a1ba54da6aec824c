using System;
using EvriNo;

namespace PowerPointPlugin.Control
{
    public partial class PowerPointController
    {
        /// <summary>
        /// Attaches to (or starts) PowerPoint on first use, hooks its show events and starts the
        /// elapsed-times timer. False when PowerPoint can't be had.
        /// </summary>
        private bool CheckPowerPoint()
        {
            if (ppApp == null)
            {
                try
                {
                    ppApp = new Microsoft.Office.Interop.PowerPoint.Application();
                    ppApp.SlideShowBegin += ppApp_SlideShowBegin;
                    ppApp.SlideShowEnd += app_SlideShowEnd;
                    ppApp.PresentationClose += ppApp_PresentationClose;
                    elapsedTimesTimer = new System.Timers.Timer(1000);
                    elapsedTimesTimer.Elapsed += OnElapsedTimerTick;
                    elapsedTimesTimer.Start();
                }
                catch (Exception exception)
                {
                    ppLogDelegate("PowerPoint is not available - " + exception.Message, PluginLogCategory.Error);
                    ppApp = null;
                }
            }
            return ppApp != null;
        }
    }
}
