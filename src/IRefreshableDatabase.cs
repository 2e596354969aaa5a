namespace Database
{
    /// <summary>
    /// Item database that takes the server's version of its items (see DatabaseSyncManager)
    /// </summary>
    public interface IRefreshableDatabase<T>
    {
        void Refresh(ResourceDatabase<T> db);
    }
}
