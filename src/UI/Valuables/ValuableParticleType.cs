namespace UI.Valuables
{
    /// <summary>
    /// What a flying valuable shows
    /// </summary>
    public enum ValuableParticleType
    {
        Exp,
        Gold,
        Cry,
        Resource
    }
}
