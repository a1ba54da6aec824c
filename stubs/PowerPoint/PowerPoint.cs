// Stand-in for PowerPoint's interop assembly (Microsoft.Office.Interop.PowerPoint) and office's
// MsoTriState: the members the PowerPoint plugin calls, over an in-memory PowerPoint with no window.
// A presentation is a plain text file the user writes (e.g. talk.ppt): one slide per block of lines,
// blocks parted by blank lines; a block's first line is the slide's title, its other lines the
// slide's notes. An exported slide image is a blank PNG of the size asked for. The show state,
// pointer, window state and zoom that the plugin sets are printed to standard error.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0, msoCTrue = 1 }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSlideShowState { ppSlideShowRunning = 1, ppSlideShowBlackScreen = 3, ppSlideShowWhiteScreen = 4, ppSlideShowDone = 5 }
    public enum PpSlideShowPointerType { ppSlideShowPointerArrow = 1, ppSlideShowPointerPen = 2, ppSlideShowPointerAlwaysHidden = 3 }
    public enum PpWindowState { ppWindowNormal = 1, ppWindowMaximized = 3 }

    internal static class Screen
    {
        internal static T Show<T>(string what, T value)
        {
            Console.Error.WriteLine("PowerPoint: " + what + " " + value);
            return value;
        }
    }

    public delegate void EApplication_SlideShowBeginEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowEndEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationCloseEventHandler(Presentation Pres);

    public class Application
    {
        public event EApplication_SlideShowBeginEventHandler SlideShowBegin;
        public event EApplication_SlideShowEndEventHandler SlideShowEnd;
        public event EApplication_PresentationCloseEventHandler PresentationClose;

        public Application() { Presentations = new Presentations(this); }

        public Presentations Presentations { get; }
        public MsoTriState Active { get; private set; } = MsoTriState.msoTrue;
        // The presentation opened last of those still open.
        public Presentation ActivePresentation => Presentations.List.LastOrDefault();
        public DocumentWindow ActiveWindow => ActivePresentation?.Window;

        public void Quit()
        {
            foreach (Presentation pres in Presentations.List.ToList())
                pres.Close();
            Active = MsoTriState.msoFalse;
        }

        internal void OnSlideShowBegin(SlideShowWindow wn) => SlideShowBegin?.Invoke(wn);
        internal void OnSlideShowEnd(Presentation pres) => SlideShowEnd?.Invoke(pres);
        internal void OnPresentationClose(Presentation pres) => PresentationClose?.Invoke(pres);
    }

    public class Presentations
    {
        internal readonly List<Presentation> List = new List<Presentation>();
        private readonly Application app;

        internal Presentations(Application app) { this.app = app; }

        public int Count => List.Count;

        /// <summary>
        /// ReadOnly, Untitled and WithWindow are ignored here, unlike PowerPoint, which honors
        /// them, for instance opening with no window when WithWindow is msoFalse.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            Presentation pres = new Presentation(app, File.ReadAllText(FileName));
            List.Add(pres);
            return pres;
        }
    }

    public class Presentation
    {
        internal readonly Application App;
        internal readonly DocumentWindow Window = new DocumentWindow();

        internal Presentation(Application app, string text)
        {
            App = app;
            List<string> block = new List<string>();
            foreach (string line in (text.Replace("\r", "") + "\n\n").Split('\n'))
            {
                if (line.Trim().Length > 0)
                    block.Add(line);
                else if (block.Count > 0)
                {
                    Slides.List.Add(new Slide(Slides.Count + 1, block[0].Trim(), block.Skip(1)));
                    block.Clear();
                }
            }
        }

        public Slides Slides { get; } = new Slides();
        public SlideShowSettings SlideShowSettings => new SlideShowSettings(this);
        public SlideShowWindow SlideShowWindow { get; internal set; }

        public void Close()
        {
            if (SlideShowWindow != null)
                SlideShowWindow.View.Exit();
            App.OnPresentationClose(this);
            App.Presentations.List.Remove(this);
        }
    }

    public class SlideShowSettings
    {
        private readonly Presentation pres;

        internal SlideShowSettings(Presentation pres) { this.pres = pres; }

        // A show already running starts again from its first slide in the same window.
        public SlideShowWindow Run()
        {
            bool running = pres.SlideShowWindow != null;
            if (!running)
                pres.SlideShowWindow = new SlideShowWindow(pres);
            pres.SlideShowWindow.View.Start();
            if (!running)
                pres.App.OnSlideShowBegin(pres.SlideShowWindow);
            return pres.SlideShowWindow;
        }
    }

    public class SlideShowWindow
    {
        internal SlideShowWindow(Presentation pres) { View = new SlideShowView(this, pres); }

        public SlideShowView View { get; }
        public MsoTriState Active { get; internal set; } = MsoTriState.msoTrue;

        // There is no screen here: no window comes to the front, so no key sent afterwards reaches the show.
        public void Activate() { }
    }

    public class SlideShowView
    {
        private readonly SlideShowWindow window;
        private readonly Presentation pres;
        private int index = 1;
        private DateTime showStart, slideStart;
        private PpSlideShowState state;
        private PpSlideShowPointerType pointerType = PpSlideShowPointerType.ppSlideShowPointerArrow;

        internal SlideShowView(SlideShowWindow window, Presentation pres)
        {
            this.window = window;
            this.pres = pres;
        }

        public PpSlideShowState State { get => state; set => state = Screen.Show("show", value); }
        public PpSlideShowPointerType PointerType { get => pointerType; set => pointerType = Screen.Show("pointer", value); }
        public Slide Slide => pres.Slides[index];
        public float SlideElapsedTime => (float)(DateTime.Now - slideStart).TotalSeconds;
        public float PresentationElapsedTime => (float)(DateTime.Now - showStart).TotalSeconds;

        internal void Start()
        {
            showStart = DateTime.Now;
            First();
        }

        // Past the last slide the show is done; from there Previous shows the last slide again.
        public void Next()
        {
            if (index < pres.Slides.Count)
                GotoSlide(index + 1);
            else
                state = PpSlideShowState.ppSlideShowDone;
        }

        public void Previous() => GotoSlide(state == PpSlideShowState.ppSlideShowDone ? index : Math.Max(index - 1, 1));
        public void First() => GotoSlide(1);
        public void Last() => GotoSlide(pres.Slides.Count);

        /// <summary>
        /// ResetSlide is ignored in this stub, which has no animations; in PowerPoint msoFalse
        /// resumes the slide's animations where they stopped.
        /// </summary>
        public void GotoSlide(int Index, MsoTriState ResetSlide = MsoTriState.msoTrue)
        {
            if (Index < 1 || Index > pres.Slides.Count)
                throw new ArgumentOutOfRangeException(nameof(Index));
            index = Index;
            slideStart = DateTime.Now;
            state = PpSlideShowState.ppSlideShowRunning;
        }

        public void Exit()
        {
            state = PpSlideShowState.ppSlideShowDone;
            window.Active = MsoTriState.msoFalse;
            pres.SlideShowWindow = null;
            pres.App.OnSlideShowEnd(pres);
        }
    }

    public class Slides : IEnumerable
    {
        internal readonly List<Slide> List = new List<Slide>();

        public int Count => List.Count;
        public Slide this[int Index] => List[Index - 1];
        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }

    public class Slide
    {
        internal Slide(int index, string title, IEnumerable<string> notes)
        {
            SlideIndex = index;
            Name = "Slide" + index;
            Shapes = new Shapes(true, new Shape(title));
            // As in PowerPoint, the notes page holds the slide's picture first and the notes text second.
            NotesPage = new SlideRange(new Shapes(false, new Shape(null), new Shape(string.Join("\r", notes))));
        }

        public int SlideIndex { get; }
        public string Name { get; }
        public Shapes Shapes { get; }
        public SlideRange NotesPage { get; }

        /// <summary>
        /// FilterName is ignored and the file is always a PNG, while PowerPoint writes the graphics
        /// format that the filter names, such as JPG or PNG.
        /// </summary>
        public void Export(string FileName, string FilterName, int ScaleWidth, int ScaleHeight)
        {
            using (Bitmap image = new Bitmap(ScaleWidth, ScaleHeight))
            using (FileStream file = File.Create(FileName))
                image.Save(file, ImageFormat.Png);
        }
    }

    public class SlideRange
    {
        internal SlideRange(Shapes shapes) { Shapes = shapes; }

        public Shapes Shapes { get; }
    }

    public class Shapes
    {
        private readonly bool hasTitle;
        private readonly Shape[] shapes;

        internal Shapes(bool hasTitle, params Shape[] shapes)
        {
            this.hasTitle = hasTitle;
            this.shapes = shapes;
        }

        public MsoTriState HasTitle => hasTitle ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        public Shape Title => hasTitle ? shapes[0] : throw new InvalidOperationException("The shapes have no title.");
        public Shape this[int Index] => shapes[Index - 1];
    }

    public class Shape
    {
        private readonly string text;

        internal Shape(string text) { this.text = text; }

        public TextFrame TextFrame => text != null ? new TextFrame(text) : throw new InvalidOperationException("This shape has no text frame.");
    }

    public class TextFrame
    {
        internal TextFrame(string text) { TextRange = new TextRange(text); }

        public TextRange TextRange { get; }
    }

    public class TextRange
    {
        internal TextRange(string text) { Text = text; }

        public string Text { get; }
    }

    public class DocumentWindow
    {
        private PpWindowState windowState = PpWindowState.ppWindowNormal;

        public PpWindowState WindowState { get => windowState; set => windowState = Screen.Show("window", value); }
        public View View { get; } = new View();
    }

    public class View
    {
        private int zoom = 100;

        public int Zoom { get => zoom; set => zoom = Screen.Show("zoom", value); }
    }
}
