/// <summary>
/// Who gives a quest (kept from the server's data; the client reads no value of it)
/// </summary>
public enum QuestProviderType
{
}
