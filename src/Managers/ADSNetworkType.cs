namespace Managers
{
    /// <summary>
    /// Ad networks; the names are the keys of the node config's ads weights
    /// </summary>
    public enum ADSNetworkType
    {
        /// <summary>
        /// Names must match the config keys exactly, so renaming one loses its weight.
        /// </summary>
        appodeal,
        unityads
    }
}
