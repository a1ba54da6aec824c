/*
 * Drives a running PowerPoint instance through COM interop as a slide show remote and publishes
 * the show's state through three caller-supplied callbacks: log, plugin event and data source.
 * RunStandardCommand and LoadPresentation first match the cached presentation, slide show window
 * and view to what PowerPoint reports, then act on the view. After that they call
 * UpdateSlideDataSources, which republishes the slide index, count, names, notes, progress and
 * exported image. Those fields are shared with the slide show event handlers and the elapsed-time
 * tick. A non-blocking lock keeps overlapping refreshes out, and a running-command flag stops the
 * tick from repeating a refresh that a command is already doing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvriNo;
using System.Windows;
using System.Timers;
using System.Threading;

using Microsoft.Office.Interop.PowerPoint;
using System.Drawing;

using Vectir.ControlLib.Utility;

using System.Windows.Forms;

namespace PowerPointPlugin.Control
{
    public partial class PowerPointController
    {
        #region locked data sources to prevent multiple updates
        // Locked for thread safety
        private object dataSourceLock = new object();
        #endregion
        #region PowerPoint objects
        /// <summary>
        /// COM objects cached between calls; the window and view are cleared when a show ends and
        /// re-created by the next command.
        /// </summary>
        private Microsoft.Office.Interop.PowerPoint.Application ppApp;
        private Presentation ppPres;
        private SlideShowWindow ssWindow;
        private SlideShowView ssView;
        /// <summary>
        /// Pointer that EraserPoint restores when it toggles the pointer back from hidden; it is
        /// updated only by the LaserPoint and InkPoint commands.
        /// </summary>
        private PpSlideShowPointerType lastPointer = PpSlideShowPointerType.ppSlideShowPointerArrow;
        #endregion
        #region data lists
        /// <summary>
        /// Processed slide titles in slide order, so an entry's position plus one is that slide's
        /// 1-based index, which LoadSlide relies on.
        /// </summary>
        private List<string> slideNames = new List<string>();
        #endregion
        #region event delegates
        /// <summary>
        /// Callback signatures the host supplies: log lines with a category, plugin events such as
        /// show begin and end, and data source values keyed by a DataSourceList id.
        /// </summary>
        public delegate void PPLogDelegate(string mssg, PluginLogCategory category);
        public delegate void PowerPointEventDelegate(PluginEventArgs eventArgs);
        public delegate void PowerPointDataEventDelegate(DataSourceEventArgs eventArgs);
        #endregion
        #region datasource delegates
        private PPLogDelegate ppLogDelegate;
        private PowerPointEventDelegate ppEventDelegate;
        private PowerPointDataEventDelegate ppDataEventDelegate;
        private GetSettingDelegate getSettingDelegate;
        #endregion
        #region general class data
        /// <summary>
        /// File names without directory, as UpdateFileNames publishes them and LoadPresentation
        /// expects them back.
        /// </summary>
        private List<string> ppFileNames = new List<string>();
        /// <summary>
        /// Last exported slide picture, owned and disposed by this class; null means no picture is
        /// available, and a blank 800x600 bitmap is then published instead.
        /// </summary>
        private Image slideImage;
        private System.Timers.Timer elapsedTimesTimer;
        /// <summary>
        /// Slide index seen at the last UpdateSlideIndex; -1 until then, which keeps the elapsed
        /// tick from triggering a full refresh before any index is known.
        /// </summary>
        private int lastSlideIndex;
        /// <summary>
        /// True while RunStandardCommand is working, so the tick does not start its own refresh of
        /// the slide data sources at the same time.
        /// </summary>
        private bool runningCommand;
        #endregion

        /// <summary>
        /// Stores the callbacks before anything else, because UpdateFileNames publishes through the
        /// data callback and reads the presentation path setting.
        /// </summary>
        public PowerPointController(PPLogDelegate logDlgt, PowerPointEventDelegate ppEventDlgt, PowerPointDataEventDelegate ppDataEventDlgt, GetSettingDelegate getSettingDlgt)
        {
            ppLogDelegate = logDlgt;
            ppEventDelegate = ppEventDlgt;
            ppDataEventDelegate = ppDataEventDlgt;
            getSettingDelegate = getSettingDlgt;

            UpdateFileNames();
            lastSlideIndex = -1;
            runningCommand = false;
        }

        /// <summary>
        /// Returns false when PowerPoint is unavailable or the id matches no command, and true
        /// otherwise, including when no presentation is open and nothing was done.
        /// </summary>
        public bool RunStandardCommand(int commandID)
        {
            bool commandRun = true;

            if (CheckPowerPoint())
            {
                // Set before any COM call so the elapsed-time tick holds back while the command
                // may change the slide.
                runningCommand = true;
                try
                {
                    // Treats a different active presentation as a change so the slide name list is
                    // rebuilt; an empty list is rebuilt too, covering the first command after a
                    // show ended.
                    bool activePresChanged = false;
                    if (ppApp.Presentations.Count > 0)
                    {
                        if (ppPres == null)
                        {
                            activePresChanged = true;
                        }
                        else
                        {
                            if (ppPres != ppApp.ActivePresentation)
                            {
                                activePresChanged = true;
                            }
                        }
                        ppPres = ppApp.ActivePresentation;

                    }
                    else
                    {
                        ppPres = null;
                    }
                    if (activePresChanged || slideNames.Count == 0)
                    {
                        UpdateSlideNames();
                    }
                }
                catch (Exception ex)
                {
                    // Failures while syncing the presentation are only logged so the command can
                    // still try to run against whatever state was cached.
                    ppLogDelegate("PowerPoint exception 1 - " + ex.Message, PluginLogCategory.Error);
                    
                }
                
                try
                {
                    if (ppPres != null)
                    {
                        // Every command, not just StartPresentation, starts a slide show when none
                        // is cached or the cached window is no longer active.
                        if (ssWindow == null)
                        {
                            ssWindow = ppPres.SlideShowSettings.Run();
                        }
                        else
                        {
                            if (ssWindow.Active == Microsoft.Office.Core.MsoTriState.msoFalse)
                            {
                                ssWindow = ppPres.SlideShowSettings.Run();
                                ssView = ssWindow.View;
                            }
                        }
                        if (ssView == null && ssWindow != null)
                        {
                            ssView = ssWindow.View;
                        }
                        if (ssView != null && ssWindow != null)
                        {
                            // Commands act on the cached view; the zoom and window-state commands
                            // act on PowerPoint's active document window instead.
                            switch (commandID)
                            {
                                case ((int)CommandList.StartPresentation): 
                                    ssWindow = ppPres.SlideShowSettings.Run();
                                    ssView = ssWindow.View;
                                    break;
                                case ((int)CommandList.EndPresentation): 
                                    ssView.Exit();
                                    break;
                                case ((int)CommandList.NextSlide): 
                                    // Once the show has passed its last slide, a further Next
                                    // closes the presentation rather than advancing.
                                    if (ssView.State != PpSlideShowState.ppSlideShowDone)
                                    {
                                        ssView.Next();
                                    }
                                    else
                                    {
                                        ppPres.Close();
                                    }
                                    break;
                                case ((int)CommandList.PreviousSlide): 
                                    ssView.Previous();
                                    break;
                                case ((int)CommandList.FirstSlide): 
                                    ssView.First();
                                    break;
                                case ((int)CommandList.LastSlide): 
                                    ssView.Last();
                                    break;
                                case ((int)CommandList.MinimizePresentation): 
                                    // Toggles between normal and maximized; any other state, such
                                    // as minimized, is set to normal.
                                    if (ppApp.ActiveWindow.WindowState == PpWindowState.ppWindowNormal)
                                    {
                                        ppApp.ActiveWindow.WindowState = PpWindowState.ppWindowMaximized;
                                    }
                                    else
                                    {
                                        ppApp.ActiveWindow.WindowState = PpWindowState.ppWindowNormal;
                                    }
                                    break;
                                case ((int)CommandList.Blank):
                                    // Pressing Blank again returns from the black screen by
                                    // activating the show window and sending an Escape keystroke,
                                    // waiting until it is processed.
                                    if (ssView.State == PpSlideShowState.ppSlideShowBlackScreen)
                                    {
                                        ppApp.ActivePresentation.SlideShowWindow.Activate();
                                        System.Windows.Forms.SendKeys.SendWait("{ESC}");
                                    }
                                    else
                                    {
                                        // First press blacks the screen; White below works the
                                        // same way with a white screen.
                                        ssView.State = PpSlideShowState.ppSlideShowBlackScreen;
                                    }
                                    break;
                                case ((int)CommandList.White):
                                    if (ssView.State == PpSlideShowState.ppSlideShowWhiteScreen)
                                    {
                                        ppApp.ActivePresentation.SlideShowWindow.Activate();
                                        System.Windows.Forms.SendKeys.SendWait("{ESC}");
                                    }
                                    else
                                    {
                                        ssView.State = PpSlideShowState.ppSlideShowWhiteScreen;
                                    }
                                    break;
                                case ((int)CommandList.ZoomOut):
                                    // Zoom moves in steps of 10 and is kept within 10 to 400: from 15,
                                    // zooming out to 5 is blocked because 15 is below 20.
                                    if (ppApp.ActiveWindow.View.Zoom >= 20)
                                    {
                                        ppApp.ActiveWindow.View.Zoom -= 10;
                                    }
                                    break;
                                case ((int)CommandList.ZoomIn):
                                    // Mirrors the zoom-out limit: 390 becomes 400, while 395 stays
                                    // because it is above 390.
                                    if (ppApp.ActiveWindow.View.Zoom <= 390)
                                    {
                                        ppApp.ActiveWindow.View.Zoom += 10;
                                    }
                                    break;
                                case ((int)CommandList.LaserPoint):
                                    ssView.PointerType = PpSlideShowPointerType.ppSlideShowPointerArrow;
                                    // Reads the pointer back from the view so EraserPoint can
                                    // later restore it.
                                    lastPointer = ssView.PointerType;
                                    break;
                                case ((int)CommandList.InkPoint):
                                    ssView.PointerType = PpSlideShowPointerType.ppSlideShowPointerPen;
                                    lastPointer = ssView.PointerType;
                                    break;
                                case ((int)CommandList.EraserPoint):
                                    // Toggle: if the pointer is hidden, the pointer last picked by
                                    // LaserPoint or InkPoint (the arrow at start) comes back;
                                    // otherwise the pointer is hidden.
                                    if (ssView.PointerType == PpSlideShowPointerType.ppSlideShowPointerAlwaysHidden)
                                    {
                                        ssView.PointerType = lastPointer;
                                    }
                                    else
                                    {
                                        ssView.PointerType = PpSlideShowPointerType.ppSlideShowPointerAlwaysHidden;
                                    }
                                    break;
                                default:
                                    commandRun = false;
                                    break;
                            }
                        }
                    }
                    // Refreshes after every command, even one that failed or did nothing, so the
                    // host shows the current slide.
                    UpdateSlideDataSources();
                }
                finally
                {
                    // Reset even when a command throws, or the timer would never refresh again.
                    runningCommand = false;
                }
            }
            else
            {
                commandRun = false;
            }
            return commandRun;
        }

        public bool RunExtendedCommand(int commandID, ExtendedCommand command)
        {
            switch (commandID)
            {
            }
            return true;
        }

        #region datasource functions
        /// <summary>
        /// Republishes one data source on request; unknown ids do nothing, and any exception is
        /// logged rather than passed to the caller.
        /// </summary>
        public void RefreshDataSource(int dataID)
        {
            try
            {
                switch (dataID)
                {
                    case ((int)DataSourceList.FileNames):
                        UpdateFileNames();
                        break;
                    case ((int)DataSourceList.SlideNames):
                        UpdateSlideNames();
                        break;
                    case ((int)DataSourceList.SlideCount):
                        UpdateSlideCount();
                        break;
                    case ((int)DataSourceList.SlideIndex):
                        UpdateSlideIndex();
                        break;
                    case ((int)DataSourceList.SlideImage):
                        // The SlideImage id is handled by the current-slide update, which
                        // publishes the title under that id and exports the slide picture as a
                        // side effect.
                        UpdateCurrentSlideName();
                        break;
                    case ((int)DataSourceList.NextSlideImage):
                        UpdateNextSlideName();
                        break;
                    case ((int)DataSourceList.LastSlideImage):
                        UpdateLastSlideName();
                        break;
                    case ((int)DataSourceList.SlideNotes):
                        UpdateSlideNotes();
                        break;
                    case ((int)DataSourceList.SlideProgress):
                        UpdateSlideProgressStr();
                        break;
                    case ((int)DataSourceList.SlideImagePp):
                        UpdateSlideImageDataSource();
                        break;
                    case ((int)DataSourceList.SlideTimeElapsed):
                        UpdateSlideElapsedTime();
                        break;
                    case ((int)DataSourceList.PresentationTimeElapsed):
                        UpdatePresentationElapsedTime();
                        break;
                }

            }
            catch (Exception exception)
            {
                ppLogDelegate("Exception refreshing datasource - " + exception.Message, PluginLogCategory.Error);
            }
        }

        /// <summary>
        /// Publishes the cached picture, or a blank 800x600 bitmap that is then kept as the cached
        /// one, so consumers always receive an image.
        /// </summary>
        private void UpdateSlideImageDataSource()
        {
            if (slideImage == null)
            {
                slideImage = new Bitmap(800, 600);
            }
            DataSourceEventArgs args = new DataSourceEventArgs((int)DataSourceList.SlideImagePp, slideImage);
            ppDataEventDelegate(args);
        }

        /// <summary>
        /// Used when a show ends: disposes the exported picture and publishes a fresh blank one in
        /// its place.
        /// </summary>
        private void ClearSlideImage()
        {
            if (slideImage != null)
            {
                slideImage.Dispose();
                slideImage = null;
            }
            UpdateSlideImageDataSource();
        }

        /// <summary>
        /// Exports the slide as an 800x600 PNG to one fixed temp file under the user's local
        /// application data and loads it into slideImage, leaving slideImage null on any failure.
        /// </summary>
        private void GetSlideImage(Slide slide)
        {
            string vectirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Vectir", "Temp");
            if (!Directory.Exists(vectirPath))
            {
                Directory.CreateDirectory(vectirPath);
            }

            string ppTempPath = Path.Combine(vectirPath, "ppImage.png");
            // The previous image is disposed before it is replaced so its GDI resources are freed.
            if (slideImage != null)
            {
                slideImage.Dispose();
                slideImage = null;
            }
            bool exportImage = true;
            try
            {
                // Each export overwrites the same file, so only the latest slide's picture is ever
                // on disk.
                slide.Export(ppTempPath, "png", 800, 600);
            }
            catch (Exception exception)
            {
                ppLogDelegate("Exception exporting slide image - " + exception.Message, PluginLogCategory.Error);
                exportImage = false;
            }
            if (exportImage)
            {
                Image loadImage = null;
                try
                {
                    // A load error is swallowed here; a null result is logged just below.
                    loadImage = Image.FromFile(ppTempPath);
                }
                catch(Exception)
                {

                }
                if (loadImage != null)
                {
                    // Image.FromFile keeps the file locked until disposed, so a copy is kept and
                    // the loaded image disposed right away, letting the next export overwrite the
                    // file.
                    slideImage = Vectir.ControlLib.Utility.Graphics.DeepCopyImage(loadImage);
                    loadImage.Dispose();
                }
                else
                {
                    ppLogDelegate("Failed to load slide image from file", PluginLogCategory.Error);
                    slideImage = null;
                }
            }
            else
            {
                slideImage = null;
            }
        }

        /// <summary>
        /// Publishes all slide-related data sources in one pass, skipping the pass when another
        /// thread is already doing one.
        /// </summary>
        private void UpdateSlideDataSources()
        {
            DateTime nowStart = DateTime.Now;
            int tryingIndex;
            // TryEnter returns at once when the lock is held, so a refresh from the tick and one
            // from a command never run together and neither waits.
            if (Monitor.TryEnter(dataSourceLock))
            {
                tryingIndex = 0;
                try
                {
                    // Index goes first because it also records lastSlideIndex for the tick; the
                    // current-slide update goes before the image publish because it is what
                    // exports the picture.
                    UpdateSlideIndex();
                    // Step counter for the error log: a throw inside UpdateNextSlideName, for
                    // example, logs index = 3 and skips every later step.
                    tryingIndex = 1;
                    UpdateSlideCount();
                    tryingIndex = 2;
                    UpdateCurrentSlideName();
                    tryingIndex = 3;
                    UpdateNextSlideName();
                    tryingIndex = 4;
                    UpdateLastSlideName();
                    tryingIndex = 5;
                    UpdateSlideProgressStr();
                    tryingIndex = 6;
                    UpdateSlideNotes();
                    tryingIndex = 7;
                    UpdateSlideImageDataSource();
                }
                catch (Exception)
                {
                    ppLogDelegate("UpdateSlideDataSources exception - index = " + tryingIndex.ToString(), PluginLogCategory.Error);
                }
                Monitor.Exit(dataSourceLock);
            }
            // Duration is logged on every call, including calls that skipped the work because the
            // lock was busy.
            DateTime nowEnd = DateTime.Now;
            TimeSpan totalTime = nowEnd - nowStart;
            ppLogDelegate("PowerPoint time = " + totalTime.ToString(), PluginLogCategory.General);
        }

        /// <summary>
        /// Moves the running show to the slide whose processed title matches exactly, searching
        /// slideNames in order so the first match wins when titles repeat.
        /// </summary>
        public void LoadSlide(string slideName)
        {
            if (ppPres != null)
            {
                if (ppPres.Slides != null)
                {
                    bool found = false;
                    int i = 0;
                    // i ends as the 1-based slide index: for names Intro, Agenda and a request for
                    // Agenda the loop stops with i = 2.
                    foreach (string sName in slideNames)
                    {
                        i++;
                        if (sName == slideName)
                        {
                            found = true;
                            break;
                        }
                    }
                    try
                    {
                        if (found)
                        {
                            // A null view throws here and is reported by the catch below as a
                            // slide that failed to load.
                            ssView.GotoSlide(i, Microsoft.Office.Core.MsoTriState.msoTrue);
                            UpdateSlideDataSources();
                        }
                        else
                        {
                            ppLogDelegate("Slide '" + slideName + "' is not available", PluginLogCategory.Warning);
                        }
                    }
                    catch (Exception)
                    {
                        ppLogDelegate("Slide '" + slideName + "' failed to load", PluginLogCategory.Warning);
                    }
                }
                else
                {
                    ppLogDelegate("No PowerPoint slides available", PluginLogCategory.Warning);
                    return;
                }
            }
            else
            {
                ppLogDelegate("No PowerPoint presentation available", PluginLogCategory.Warning);
            }
        }

        /// <summary>
        /// Publishes the current slide's title under the SlideImage id, or Unknown when there is no
        /// presentation, no view, or the show is done, and exports that slide's picture along the
        /// way.
        /// </summary>
        private void UpdateCurrentSlideName()
        {
            string slideName = "Unknown";
            if (ppPres != null)
            {
                if (ppApp.ActivePresentation != null)
                {
                    if (ssView != null)
                    {
                        if (ssView.State != PpSlideShowState.ppSlideShowDone)
                        {
                            if (ssView.Slide != null)
                            {
                                slideName = GetSlideName(ssView.Slide);
                                GetSlideImage(ssView.Slide);
                            }
                        }
                    }
                }
            }

            DataSourceEventArgs args = new DataSourceEventArgs((int)DataSourceList.SlideImage, slideName);
            ppDataEventDelegate(args);
        }

        /// <summary>
        /// Publishes the title of the slide after the current one: at index 3 of 5 it reads slide
        /// 4, and at 5 of 5 it reports the end marker.
        /// </summary>
        private void UpdateNextSlideName()
        {
            string slideName = "Unknown";
            if (ppPres != null)
            {
                if (ssView != null)
                {
                    if (ssView.State != PpSlideShowState.ppSlideShowDone)
                    {
                        // GetSlideIndex gives 0 when the view has no slide, in which case slide 1
                        // is treated as next.
                        int index = GetSlideIndex();
                        if (index < ppApp.ActivePresentation.Slides.Count)
                        {
                            slideName = GetSlideName(ppApp.ActivePresentation.Slides[index + 1]);
                        }
                        else
                        {
                            slideName = "[End of slides]";
                        }
                    }
                }
            }

            DataSourceEventArgs args = new DataSourceEventArgs((int)DataSourceList.NextSlideImage, slideName);
            ppDataEventDelegate(args);
        }

        /// <summary>
        /// Publishes the title of the slide before the current one: index 4 reads slide 3, while
        /// index 1, or 0 when no slide is known, reports the start marker.
        /// </summary>
        private void UpdateLastSlideName()
        {
            string slideName = "Unknown";
            if (ppPres != null)
            {
                if (ssView != null)
                {
                    if (ssView.State != PpSlideShowState.ppSlideShowDone)
                    {
                        int index = GetSlideIndex();
                        if (index > 1)
                        {
                            if (ppApp.ActivePresentation.Slides != null && ppApp.ActivePresentation.Slides.Count > 1 && ppApp.ActivePresentation.Slides[index - 1] != null)
                            {
                                slideName = GetSlideName(ppApp.ActivePresentation.Slides[index - 1]);
                            }
                        }
                        else
                        {
                            slideName = "[Start of slides]";
                        }
                    }
                }
            }

            DataSourceEventArgs args = new DataSourceEventArgs((int)DataSourceList.LastSlideImage, slideName);
            ppDataEventDelegate(args);
        }

        /// <summary>
        /// Publishes the current slide's speaker notes with line breaks turned into CRLF, using a
        /// placeholder when no notes can be read.
        /// </summary>
        private void UpdateSlideNotes()
        {
            string notes = "";
            if (ppPres != null)
            {
                try
                {
                    if (ppApp.ActivePresentation != null)
                    {
                        if (ssView != null)
                        {
                            if (ssView.State != PpSlideShowState.ppSlideShowDone)
                            {
                                if (ssView.Slide != null)
                                {
                                    if (ssView.Slide.NotesPage != null)
                                    {
                                        // Tries notes-page shapes 2 to 4 in turn, keeping the
                                        // first non-empty text; a shape that is missing or has no
                                        // text frame throws and is skipped.
                                        int i = 2;
                                        do
                                        {
                                            try
                                            {
                                                notes = ssView.Slide.NotesPage.Shapes[i].TextFrame.TextRange.Text.Replace("\r", "\r\n");
                                            }
                                            catch (Exception) { }
                                            i++;
                                        } while (i < 5 && notes.Length == 0);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    notes = "Exception reading notes";
                }                
            }
            // Empty text and text that parses as a whole integer, such as 12, both end up as No
            // notes.
            if (notes == string.Empty)
            {
                notes = "No notes";
            }
            int slideNumber;
            // Eliminate crash bug if only slide number in notes - HACK
            if (Int32.TryParse(notes, out slideNumber))
            {
                notes = "No notes";
            }
            DataSourceEventArgs args = new DataSourceEventArgs((int)DataSourceList.SlideNotes, notes);
            ppDataEventDelegate(args);
        }

        /// <summary>
        /// Publishes the time on the current slide as whole minutes and two-digit seconds: 125.4 s
        /// gives 2m:05s, and 3725 s gives 62m:05s since minutes are not wrapped into hours.
        /// </summary>
        private void UpdateSlideElapsedTime()
        {
            float elapsedTime = 0.0f;
            if (ppPres != null)
            {
                if (ssView != null)
                {
                    elapsedTime = ssView.SlideElapsedTime;
                }
            }
            TimeSpan elapsedTimespan = TimeSpan.FromSeconds(elapsedTime);
            // The cast truncates TotalMinutes, so 2.09 minutes shows as 2.
            string elapsedStr = String.Format("{0}m:{1:D2}s", (Int32)elapsedTimespan.TotalMinutes, elapsedTimespan.Seconds);
            DataSourceEventArgs args = new DataSourceEventArgs((int)DataSourceList.SlideTimeElapsed, elapsedStr);
            ppDataEventDelegate(args);
        }

        /// <summary>
        /// Publishes whole-show time as hours, minutes and seconds: 3725 s gives 01h:02m:05s.
        /// </summary>
        private void UpdatePresentationElapsedTime()
        {
            float elapsedTime = 0.0f;
            if (ppPres != null)
            {
                if (ssView != null)
                {
                    elapsedTime = ssView.PresentationElapsedTime;
                }
            }
            TimeSpan elapsedTimespan = TimeSpan.FromSeconds(elapsedTime);
            // Hours is the hour component without days, so 25 hours displays as 01h.
            string elapsedStr = String.Format("{0:D2}h:{1:D2}m:{2:D2}s", elapsedTimespan.Hours, elapsedTimespan.Minutes, elapsedTimespan.Seconds);
            DataSourceEventArgs args = new DataSourceEventArgs((int)DataSourceList.PresentationTimeElapsed, elapsedStr);
            ppDataEventDelegate(args);
        }

        /// <summary>
        /// Publishes text such as 3 of 12; with a view but no current slide it gives 0 of 12, and
        /// with no presentation or view it gives ? of ?.
        /// </summary>
        private void UpdateSlideProgressStr()
        {
            string progressStr = "? of ?";
            if (ppPres != null)
            {
                if (ssView != null)
                {
                    progressStr = GetSlideIndex().ToString() + " of " + GetSlideCount().ToString();
                }
            }
            DataSourceEventArgs args = new DataSourceEventArgs((int)DataSourceList.SlideProgress, progressStr);
            ppDataEventDelegate(args);
        }

        private void UpdateSlideCount()
        {
            DataSourceEventArgs args = new DataSourceEventArgs((int)DataSourceList.SlideCount, GetSlideCount());
            ppDataEventDelegate(args);
        }

        /// <summary>
        /// Counts the slides in the active presentation, giving 0 when no presentation is cached.
        /// </summary>
        private int GetSlideCount()
        {
            int slideCount = 0;
            if (ppPres != null)
            {
                if (ppApp.ActivePresentation != null)
                {
                    if (ppApp.ActivePresentation.Slides != null)
                    {
                        slideCount = ppApp.ActivePresentation.Slides.Count;
                    }
                }
            }
            return slideCount;
        }

        /// <summary>
        /// Records the index for the tick's change check before publishing it; since GetSlideIndex
        /// gives 0 or more, lastSlideIndex stays off -1 after the first call.
        /// </summary>
        private void UpdateSlideIndex()
        {
            lastSlideIndex = GetSlideIndex();
            DataSourceEventArgs args = new DataSourceEventArgs((int)DataSourceList.SlideIndex, GetSlideIndex());
            ppDataEventDelegate(args);
        }

        /// <summary>
        /// Returns the 1-based index of the slide shown in the running view, or 0 when there is no
        /// presentation or view, the show is done, or the view has no slide.
        /// </summary>
        private int GetSlideIndex()
        {
            int slideIndex = 0;
            if (ppPres != null)
            {
                if (ppApp.ActivePresentation != null)
                {
                        if (ssView != null)
                        {
                            if (ssView.State != PpSlideShowState.ppSlideShowDone)
                            {
                                if (ssView.Slide != null)
                                {
                                    slideIndex = ssView.Slide.SlideIndex;                                    
                                }
                            }
                        }
                }
            }
            return slideIndex;
        }

        /// <summary>
        /// Rebuilds slideNames from the active presentation in slide order and publishes the list,
        /// leaving it empty when PowerPoint is not available.
        /// </summary>
        private void UpdateSlideNames()
        {
            if (slideNames.Count > 0)
            {
                slideNames.Clear();
            }
            if (ppApp != null)
            {
                if (ppApp.ActivePresentation != null)
                {
                    foreach (Slide slide in ppApp.ActivePresentation.Slides)
                    {
                        slideNames.Add(GetSlideName(slide));
                    }
                }
            }
            else
            {
                slideNames.Clear();
            }
            DataSourceEventArgs args = new DataSourceEventArgs((int)DataSourceList.SlideNames, slideNames);
            ppDataEventDelegate(args);
        }

        /// <summary>
        /// Uses the title placeholder's text, falling back to the slide's own name when there is no
        /// title or it is empty, then passes the result through CheckSlideTitle.
        /// </summary>
        private string GetSlideName(Slide slide)
        {
            string slideName = null;
            try
            {
                Shape title = null;
                if (slide.Shapes != null && slide.Shapes.HasTitle == Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    title = slide.Shapes.Title;
                }
                if (title != null)
                {
                    if (title.TextFrame != null && title.TextFrame.TextRange != null)
                    {
                        slideName = title.TextFrame.TextRange.Text;
                    }
                }
                if (slideName == null)
                {
                    slideName = slide.Name;
                }
                else
                {
                    if (slideName.Length == 0)
                    {
                        slideName = slide.Name;
                    }
                }
                slideName = CheckSlideTitle(slideName);
            }
            catch (Exception exception)
            {
                ppLogDelegate("Slide name exception - " + exception.Message, PluginLogCategory.Error);
            }
            // After an exception before any name was found, an empty string is returned so callers
            // never get null.
            if (slideName == null)
            {
                slideName = "";
            }
            return slideName;
        }

        /// <summary>
        /// Lists presentation files in the configured folder; when the setting is missing or the
        /// folder does not exist, the previous list is kept and published again.
        /// </summary>
        private void UpdateFileNames()
        {
            var pptPath = getSettingDelegate("PresentationPath");
            if (pptPath != null && Directory.Exists(pptPath))
            {                
                ppFileNames.Clear();
                // A three-letter extension pattern in Directory.GetFiles also matches longer
                // extensions, so .pptx files are included.
                string[] files = Directory.GetFiles(pptPath, "*.ppt");
                foreach(string file in files)
                {
                    ppFileNames.Add(Path.GetFileName(file));
                }
            }
            DataSourceEventArgs args = new DataSourceEventArgs((int)DataSourceList.FileNames, ppFileNames);
            ppDataEventDelegate(args);
        }
        #endregion
        
        /// <summary>
        /// Opens the named file from the configured folder, starts its slide show and refreshes all
        /// slide data, reporting failures in message boxes rather than the log.
        /// </summary>
        public void LoadPresentation(string fileName)
        {
            try
            {
                ppLogDelegate("Loading presentation - " + fileName, PluginLogCategory.General);
                var pptPath = getSettingDelegate("PresentationPath");
                if (pptPath != null && Directory.Exists(pptPath))
                {
                    string[] files = Directory.GetFiles(pptPath, "*.ppt");
                    foreach (string file in files)
                    {
                        // The name must be the file's whole name, as the file-name list gives it.
                        if (Path.GetFileName(file) == fileName)
                        {
                            if (CheckPowerPoint())
                            {
                                try
                                {
                                    // Closing the presentation already open is best effort; an
                                    // error, such as there being none, is ignored.
                                    ppPres.Close();
                                }
                                catch(Exception)
                                { }
                                try
                                {
                                    // Opens read-only, untitled and with a window.
                                    ppPres = ppApp.Presentations.Open(file, Microsoft.Office.Core.MsoTriState.msoCTrue, Microsoft.Office.Core.MsoTriState.msoCTrue, Microsoft.Office.Core.MsoTriState.msoCTrue);
                                }
                                catch (Exception exception)
                                {
                                    System.Windows.Forms.MessageBox.Show("PowerPoint Exception 2 - " + exception.Message);
                                }
                                try
                                {
                                    ssWindow = ppPres.SlideShowSettings.Run();
                                    ssView = ssWindow.View;
                                    UpdateSlideNames();
                                    UpdateSlideDataSources();
                                }
                                catch (Exception exception)
                                {
                                    System.Windows.Forms.MessageBox.Show("PowerPoint Exception 3 - " + exception.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show("PowerPoint Exception 1 - " + exception.Message);
            }            
        }

        #region powerpoint check title fix awkward title issues
        /// <summary>
        /// Makes a title fit for display: an empty title gets a placeholder, longer ones are cut to
        /// their first 50 characters, and line breaks become spaces.
        /// </summary>
        private string CheckSlideTitle(string title)
        {
            if (title != null)
            {
                if (title.Length == 0)
                {
                    title = "No silde title";
                }
            }
            // Cutting happens before line breaks are replaced, and replacing a two-character line
            // break with one space only shortens the text, so the result stays at 50 characters or
            // fewer.
            if (title.Length > 50)
            {
                title = title.Remove(50);
            }
            title = title.Replace(Environment.NewLine, " ");
            // Vertical-tab characters inside title text are also turned into spaces.
            title = title.Replace("\u000B", " ");
            return title;
        }
        #endregion
        
        #region powerpoint event handlers
	    /// <summary>
	    /// Passes the start of a slide show on to the host as a ShowBegin plugin event, with the
	    /// event id sent as a string.
	    /// </summary>
	    void ppApp_SlideShowBegin(SlideShowWindow Wn)
	    {
            PluginEventArgs args = new PluginEventArgs(((int)EventList.ShowBegin).ToString());
            ppEventDelegate(args);
	    }

	    /// <summary>
	    /// Drops the cached window and view so the next command starts a new show, empties and
	    /// republishes the slide names, resets the picture to blank and raises ShowEnd; any error
	    /// is swallowed.
	    /// </summary>
	    void app_SlideShowEnd(Presentation Pres)
	    {
            try{
                ssWindow = null;
                ssView = null;
                slideNames.Clear();
                ClearSlideImage();
                DataSourceEventArgs slideNamesArgs = new DataSourceEventArgs((int)DataSourceList.SlideNames, slideNames);
                ppDataEventDelegate(slideNamesArgs);
                PluginEventArgs args = new PluginEventArgs(((int)EventList.ShowEnd).ToString());
                ppEventDelegate(args);
            }
            catch(Exception)
            {
            }
            
	    }

        /// <summary>
        /// Clearing the cached presentation makes the next command read the active one again and
        /// treat it as changed, which rebuilds the slide names.
        /// </summary>
        void ppApp_PresentationClose(Presentation Pres)
        {
            ppPres = null; 
        }
        #endregion
        
        #region cleanup
        /// <summary>
        /// Closes the presentation and quits PowerPoint only while the application reports itself
        /// active, then stops the elapsed timer; every error is swallowed.
        /// </summary>
        public void CloseController()
        {
            try
            {
                if (ppPres != null)
                {
                    if (ppApp.Active == Microsoft.Office.Core.MsoTriState.msoTrue)
                    {
                        ppPres.Close();
                    }
                }
                if (ppApp != null)
                {
                    if (ppApp.Active == Microsoft.Office.Core.MsoTriState.msoTrue)
                    {
                        ppApp.Quit();
                    }
                }
                if (elapsedTimesTimer != null)
                {
                    elapsedTimesTimer.Stop();
                }
            }
            catch(Exception)
            {

            }
        }
        #endregion

        /// <summary>
        /// Has the shape of a System.Timers Elapsed handler: it republishes both elapsed times on
        /// each call and runs a full refresh only after an index has been recorded, when it differs
        /// from the live index and no command is running.
        /// </summary>
        private void OnElapsedTimerTick(Object source, ElapsedEventArgs e)
        {
                UpdatePresentationElapsedTime();
                UpdateSlideElapsedTime();
                if (lastSlideIndex != -1 && lastSlideIndex != GetSlideIndex() && !runningCommand)
                {
                    UpdateSlideDataSources();
                }
        }
    }
}
