/*
 * Runs the PowerPoint plugin end to end against presentations written as plain text, where a blank
 * line separates slides, a slide's first line is its title and any lines after it are its notes,
 * as the assertions below read them. Each test gets a fresh temp folder, a plugin pointed at that
 * folder through its PresentationPath setting, and lists that capture every data source event,
 * plugin event and log entry. Tests drive the plugin only through its public commands and sinks.
 * They read its state back from the captured events, or reach the running PowerPoint application
 * through private fields to check window, zoom and pointer state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EvriNo;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using PowerPointPlugin.Control;
using Xunit;

namespace PowerPointPlugin.Tests
{
    public class PowerPointPluginTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance gives each test its own folder, so leftover or parallel
        /// runs never share files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "pptests-" + Guid.NewGuid().ToString("N"));
        readonly PowerPoint plugin = new PowerPoint();
        /// <summary>
        /// The plugin's timer also raises DataSourceEvent, as the elapsed-time test shows, so every
        /// access to this list takes its lock.
        /// </summary>
        readonly List<DataSourceEventArgs> data = new List<DataSourceEventArgs>();
        readonly List<string> events = new List<string>();
        readonly List<PluginLogEventArgs> log = new List<PluginLogEventArgs>();

        public PowerPointPluginTests()
        {
            Directory.CreateDirectory(folder);
            // Three slides: Welcome with one note line, Results with the note "Sales went up.",
            // and Questions with no notes.
            File.WriteAllText(Path.Combine(folder, "talk.ppt"), "Welcome\nGreet the audience.\n\nResults\nSales went up.\n\nQuestions\n");
            File.WriteAllText(Path.Combine(folder, "review.ppt"), "Year in review\n\nNext year\n");
            // Only PresentationPath gets an answer; every other setting the plugin asks for reads
            // as null.
            plugin.BindGetSettingDelegate(key => key == "PresentationPath" ? folder : null);
            plugin.DataSourceEvent += (s, e) => { lock (data) data.Add(e); };
            plugin.PluginEvent += (s, e) => { lock (events) events.Add(e.EventString); };
            plugin.PluginLogEvent += (s, e) => { lock (log) log.Add(e); };
            // Initialise must run before EnablePlugin, and both run after the handlers are
            // attached so the first events are captured.
            plugin.Initialise();
            plugin.EnablePlugin();
        }

        public void Dispose()
        {
            plugin.ClosePlugin();
            // The recursive delete also removes files that tests write. It runs after ClosePlugin,
            // which the closing test shows closes the presentation.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Returns the most recent event with that ID. If none was ever raised, Last throws, so a
        /// source that never published fails the test.
        /// </summary>
        DataSourceEventArgs Last(DataSourceList id)
        {
            lock (data) return data.Last(e => e.DataID == (int)id);
        }

        /// <summary>
        /// The last published slide index; the tests read 0 as "no running show".
        /// </summary>
        int Index => Last(DataSourceList.SlideIndex).IntegerData;

        void Run(CommandList command) => Assert.True(plugin.RunStandardCommand((int)command));

        void Open(string name) => Assert.True(plugin.SetStringData((int)DataSourceList.FileNames, name));

        Application PowerPointApp()
        {
            // Reads the private fields powerPointController and ppApp by reflection; if either
            // field is renamed, GetField returns null and these helpers throw.
            object controller = typeof(PowerPoint).GetField("powerPointController", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin);
            return (Application)typeof(PowerPointController).GetField("ppApp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
        }

        /// <summary>
        /// Throws when the active presentation has no slide show window, so only call it while a
        /// show is running.
        /// </summary>
        SlideShowView View() => PowerPointApp().ActivePresentation.SlideShowWindow.View;

        [Fact]
        public void CommandsDriveTheSlideShow()
        {
            // Opening through the sink starts the show on slide 1.
            Open("talk.ppt");
            Run(CommandList.NextSlide);
            Assert.Equal(2, Index);
            Run(CommandList.LastSlide);
            Assert.Equal(3, Index);
            Run(CommandList.PreviousSlide);
            Assert.Equal(2, Index);
            Run(CommandList.FirstSlide);
            Assert.Equal(1, Index);
            // Ending the show publishes index 0. A later StartPresentation must begin again at
            // slide 1, whatever the NextSlide before it did.
            Run(CommandList.EndPresentation);
            Assert.Equal(0, Index);
            Run(CommandList.NextSlide);
            Run(CommandList.StartPresentation);
            Assert.Equal(1, Index);
        }

        [Fact]
        public void BlankAndWhiteBlankTheShow()
        {
            Open("talk.ppt");
            Run(CommandList.Blank);
            // Blank gives a black screen and White a white one.
            Assert.Equal(PpSlideShowState.ppSlideShowBlackScreen, View().State);
            Run(CommandList.White);
            Assert.Equal(PpSlideShowState.ppSlideShowWhiteScreen, View().State);
        }

        [Fact]
        public void WindowCommandsToggleMaximisedAndZoom()
        {
            Open("talk.ppt");
            // The first MinimizePresentation leaves the window maximised and the second returns it
            // to normal, so the command toggles between the two states.
            Run(CommandList.MinimizePresentation);
            Assert.Equal(PpWindowState.ppWindowMaximized, PowerPointApp().ActiveWindow.WindowState);
            Run(CommandList.MinimizePresentation);
            Assert.Equal(PpWindowState.ppWindowNormal, PowerPointApp().ActiveWindow.WindowState);
            // Zoom moves in steps of 10 from the default of 100.
            Run(CommandList.ZoomIn);
            Assert.Equal(110, PowerPointApp().ActiveWindow.View.Zoom);
            Run(CommandList.ZoomOut);
            Assert.Equal(100, PowerPointApp().ActiveWindow.View.Zoom);
        }

        /// <summary>
        /// A step is taken only if the result stays within 10 to 400: 390+10 gives 400, but 395+10
        /// would be 405, so the zoom stays at 395; 20-10 gives 10, but 15-10 would be 5.
        /// </summary>
        [Theory]
        [InlineData(390, CommandList.ZoomIn, 400)]
        [InlineData(395, CommandList.ZoomIn, 395)]
        [InlineData(20, CommandList.ZoomOut, 10)]
        [InlineData(15, CommandList.ZoomOut, 15)]
        public void ZoomStaysWithin10To400(int zoom, CommandList command, int expected)
        {
            Open("talk.ppt");
            PowerPointApp().ActiveWindow.View.Zoom = zoom;
            Run(command);
            Assert.Equal(expected, PowerPointApp().ActiveWindow.View.Zoom);
        }

        [Fact]
        public void PointerCommandsSetPenArrowAndHideRestoresTheLastChosen()
        {
            Open("talk.ppt");
            // The pen is chosen first. EraserPoint then hides the pointer, a second EraserPoint
            // restores the pen, and LaserPoint switches to the arrow.
            Run(CommandList.InkPoint);
            Assert.Equal(PpSlideShowPointerType.ppSlideShowPointerPen, View().PointerType);
            Run(CommandList.EraserPoint);
            Assert.Equal(PpSlideShowPointerType.ppSlideShowPointerAlwaysHidden, View().PointerType);
            Run(CommandList.EraserPoint);
            Assert.Equal(PpSlideShowPointerType.ppSlideShowPointerPen, View().PointerType);
            Run(CommandList.LaserPoint);
            Assert.Equal(PpSlideShowPointerType.ppSlideShowPointerArrow, View().PointerType);
        }

        [Fact]
        public void StartingTheShowOfAnotherPresentationDrivesThatShow()
        {
            Open("talk.ppt");
            // The user opens a second presentation in PowerPoint itself.
            PowerPointApp().Presentations.Open(Path.Combine(folder, "review.ppt"), MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoTrue);
            // review.ppt is now the active presentation, so StartPresentation has to run its show
            // rather than talk's, and NextSlide lands on review's slide 2.
            Run(CommandList.StartPresentation);
            Run(CommandList.NextSlide);
            Assert.Equal(2, View().Slide.SlideIndex);
        }

        [Fact]
        public void AFailedCommandLeavesTheTimerFollowingTheShow()
        {
            File.WriteAllText(Path.Combine(folder, "empty.ppt"), "");
            Run(CommandList.NextSlide);
            // A presentation with no slides has no show to run.
            PowerPointApp().Presentations.Open(Path.Combine(folder, "empty.ppt"), MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoTrue);
            // Opened behind the plugin's back, the presentation has no slides, so the command
            // throws out of RunStandardCommand.
            Assert.ThrowsAny<Exception>(() => plugin.RunStandardCommand((int)CommandList.NextSlide));
            Open("talk.ppt");
            // The slide is advanced directly in PowerPoint, so only the timer can publish index 2.
            // The sleep gives it at least one tick, which shows the earlier exception did not stop
            // it.
            View().Next();
            Thread.Sleep(2000);
            Assert.Equal(2, Index);
        }

        [Fact]
        public void FileNamesListsThePresentationsAndTheSinkOpensOne()
        {
            // The listing order is not fixed, so the names are sorted before comparing.
            plugin.RefreshDataSource((int)DataSourceList.FileNames);
            Assert.Equal(new[] { "review.ppt", "talk.ppt" }, Last(DataSourceList.FileNames).StringList.OrderBy(n => n));

            // Opening publishes the slide titles and starts at index 1.
            Open("review.ppt");
            Assert.Equal(new[] { "Year in review", "Next year" }, Last(DataSourceList.SlideNames).StringList);
            Assert.Equal(1, Index);
        }

        [Fact]
        public void TheSinkOpensOnlyThePresentationWithThatWholeName()
        {
            // smalltalk.ppt ends with the same text as talk.ppt. Opening talk.ppt must still load
            // talk's three slides, and the empty name, although accepted, must open nothing,
            // leaving a single ShowBegin event.
            File.WriteAllText(Path.Combine(folder, "smalltalk.ppt"), "Small talk\n");
            Open("talk.ppt");
            Open("");
            Assert.Equal(new[] { "Welcome", "Results", "Questions" }, Last(DataSourceList.SlideNames).StringList);
            Assert.Equal(new[] { ((int)EventList.ShowBegin).ToString() }, events);
        }

        [Fact]
        public void SlideSinkGoesToTheSlideWithThatTitle()
        {
            Open("talk.ppt");
            // Goes to slide 3 because its title is Questions.
            Assert.True(plugin.SetStringData((int)DataSourceList.SlideNames, "Questions"));
            Assert.Equal(3, Index);
        }

        [Fact]
        public void StatusSourcesFollowTheShow()
        {
            Open("talk.ppt");
            Run(CommandList.NextSlide);
            Assert.Equal(2, Index);
            // After one NextSlide on a three-slide show, every status source must describe slide
            // 2, Results.
            Assert.Equal(3, Last(DataSourceList.SlideCount).IntegerData);
            Assert.Equal("Results", Last(DataSourceList.SlideImage).StringData);
            // NextSlideImage and LastSlideImage carry the titles of the following and the
            // preceding slide.
            Assert.Equal("Questions", Last(DataSourceList.NextSlideImage).StringData);
            Assert.Equal("Welcome", Last(DataSourceList.LastSlideImage).StringData);
            Assert.Equal("Sales went up.", Last(DataSourceList.SlideNotes).StringData);
            // The progress source reads "current of total".
            Assert.Equal("2 of 3", Last(DataSourceList.SlideProgress).StringData);
            // The exported picture of the slide is 800 pixels wide.
            Assert.Equal(800, Last(DataSourceList.SlideImagePp).ImageData.Width);
            // The exported image reached the host: the blank fallback comes only after a logged error.
            Assert.DoesNotContain(log, l => l.Category == PluginLogCategory.Error);
        }

        [Fact]
        public void ElapsedTimesArePublishedByTheTimerInTheirFormats()
        {
            Open("talk.ppt");
            // Clearing first means only values published after the open count. The 2.5 s sleep
            // lets the timer publish at least once.
            lock (data) data.Clear();
            Thread.Sleep(2500);
            // The slide time shows unpadded minutes and two-digit seconds; the presentation time
            // shows two-digit hours, minutes and seconds.
            Assert.Matches(@"^\d+m:\d\ds$", Last(DataSourceList.SlideTimeElapsed).StringData);
            Assert.Matches(@"^\d\dh:\d\dm:\d\ds$", Last(DataSourceList.PresentationTimeElapsed).StringData);
        }

        [Fact]
        public void ShowBeginAndShowEndArriveAsEvents()
        {
            Open("talk.ppt");
            Run(CommandList.EndPresentation);
            // Event strings are the EventList values written as integers.
            Assert.Equal(new[] { ((int)EventList.ShowBegin).ToString(), ((int)EventList.ShowEnd).ToString() }, events);
        }

        [Fact]
        public void ClosingThePluginClosesThePresentationAndQuitsPowerPoint()
        {
            Open("talk.ppt");
            Application app = PowerPointApp();
            // Dispose calls ClosePlugin again afterwards, so a repeated close must not throw.
            plugin.ClosePlugin();
            Assert.Equal(((int)EventList.ShowEnd).ToString(), events.Last());
            Assert.Equal(MsoTriState.msoFalse, app.Active);
        }

        [Fact]
        public void NextAfterTheEndOfTheShowClosesThePresentation()
        {
            Open("talk.ppt");
            // Going past the last slide ends the show, which reads "0 of 3" with the count kept.
            // One more NextSlide closes the presentation and raises ShowEnd.
            Run(CommandList.LastSlide);
            Run(CommandList.NextSlide);
            Assert.Equal("0 of 3", Last(DataSourceList.SlideProgress).StringData);
            Run(CommandList.NextSlide);
            Assert.Equal(0, PowerPointApp().Presentations.Count);
            Assert.Equal(((int)EventList.ShowEnd).ToString(), events.Last());
        }

        [Fact]
        public void WithoutAPresentationTheSourcesReportDefaults()
        {
            // With nothing open, the command is still accepted and the sources publish their
            // defaults.
            Run(CommandList.NextSlide);
            Assert.Equal(0, Index);
            Assert.Equal("? of ?", Last(DataSourceList.SlideProgress).StringData);
            Assert.Equal("Unknown", Last(DataSourceList.SlideImage).StringData);
        }

        /// <summary>
        /// A vertical tab, which is the line break inside a title, becomes a space, and titles are
        /// cut to their first 50 characters. The third case keeps a trailing space, so the cut does
        /// not trim.
        /// </summary>
        [Theory]
        [InlineData("Plain title", "Plain title")]
        [InlineData("Part one\u000Bintro", "Part one intro")]
        [InlineData("An overly long slide title that goes on well past fifty characters", "An overly long slide title that goes on well past ")]
        public void SlideNamesAreTitlesCutTo50WithLineBreaksAsSpaces(string title, string name)
        {
            File.WriteAllText(Path.Combine(folder, "one.ppt"), title + "\n");
            Open("one.ppt");
            Assert.Equal(name, Last(DataSourceList.SlideNames).StringList.Single());
            Assert.Equal(name, Last(DataSourceList.SlideImage).StringData);
        }

        [Fact]
        public void SlideLookupTakesTheFirstMatchAndLeavesUnknownTitles()
        {
            // The titles are A, B, A. Looking up A from the last slide goes to the first A (index
            // 1). The unknown C leaves the slide unchanged and logs a warning that quotes the
            // title.
            File.WriteAllText(Path.Combine(folder, "dup.ppt"), "A\n\nB\n\nA\n");
            Open("dup.ppt");
            Run(CommandList.LastSlide);
            plugin.SetStringData((int)DataSourceList.SlideNames, "A");
            Assert.Equal(1, Index);
            plugin.SetStringData((int)DataSourceList.SlideNames, "C");
            Assert.Equal(1, View().Slide.SlideIndex);
            Assert.Contains(log, l => l.Category == PluginLogCategory.Warning && l.Message.Contains("'C'"));
        }

        /// <summary>
        /// Note lines are joined with CRLF. Empty notes, or notes made of a number only, read "No
        /// notes".
        /// </summary>
        [Theory]
        [InlineData("T\nfirst\nsecond\n", "first\r\nsecond")]
        [InlineData("T\n", "No notes")]
        [InlineData("T\n42\n", "No notes")]
        public void NotesJoinTheirLinesAndEmptyOrNumberOnlyNotesReadNoNotes(string slide, string notes)
        {
            File.WriteAllText(Path.Combine(folder, "notes.ppt"), slide);
            Open("notes.ppt");
            Assert.Equal(notes, Last(DataSourceList.SlideNotes).StringData);
        }
    }
}
