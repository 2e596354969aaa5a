namespace MiriZa.Match3
{
    /// <summary>
    /// Board item that registers the pools of its prefabs when the board settings build the caches
    /// </summary>
    public interface IPoolInitiator
    {
        void InitiatePools();
    }
}
