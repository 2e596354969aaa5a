namespace IAP
{
    /// <summary>
    /// Products of the store (MyIAPConstants gives their store ids)
    /// </summary>
    public enum MyIAPProduct
    {
        CrystalsFew,
        CrystalsSome,
        CrystalsMedium,
        CrystalsMany
    }
}
