namespace UI.Valuables
{
    /// <summary>
    /// Camera that sees the point valuables fly from
    /// </summary>
    public enum SourceCamtype
    {
        World,
        UI
    }
}
