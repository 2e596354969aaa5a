namespace Room
{
    /// <summary>
    /// When a workbench's emitter plays: as its animation starts, or on an event of the animation
    /// </summary>
    public enum EmitterEntryType
    {
        AnimationStart,
        Event
    }
}
