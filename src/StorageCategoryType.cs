/// <summary>
/// Shop tab of a room item; the lower-case name makes the tab's translation key (shop.tab.&lt;name&gt;)
/// </summary>
public enum StorageCategoryType
{
    None,
    Furniture,
    Pantry
}
