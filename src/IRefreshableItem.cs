namespace DatabaseItems
{
    /// <summary>
    /// Item that takes its values from the server's version of it (T is its exported resource)
    /// </summary>
    public interface IRefreshableItem<T>
    {
        void Refresh(T resource);
    }
}
