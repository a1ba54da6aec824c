namespace PowerPointPlugin
{
    /// <summary>
    /// Standard command ids, as PowerPointController.RunStandardCommand switches on them.
    /// </summary>
    public enum CommandList
    {
        StartPresentation,
        EndPresentation,
        NextSlide,
        PreviousSlide,
        FirstSlide,
        LastSlide,
        MinimizePresentation,
        Blank,
        White,
        ZoomOut,
        ZoomIn,
        LaserPoint,
        InkPoint,
        EraserPoint
    }

    /// <summary>
    /// Data source ids. FileNames and SlideNames are also the ids of the string sinks that open a
    /// presentation and go to a slide taken from those lists.
    /// </summary>
    public enum DataSourceList
    {
        FileNames,
        SlideNames,
        SlideCount,
        SlideIndex,
        SlideImage,
        NextSlideImage,
        LastSlideImage,
        SlideNotes,
        SlideProgress,
        SlideImagePp,
        SlideTimeElapsed,
        PresentationTimeElapsed
    }

    public enum EventList
    {
        ShowBegin,
        ShowEnd
    }
}
