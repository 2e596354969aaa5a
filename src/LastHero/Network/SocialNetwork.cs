namespace LastHero.Network
{
    /// <summary>
    /// Account the player signs in with; the name is sent as the social id
    /// </summary>
    public enum SocialNetwork
    {
        /// <summary>
        /// The name itself is sent, so renaming a member changes the social id.
        /// </summary>
        GP,
        GP_ANON,
        EDITOR
    }
}
