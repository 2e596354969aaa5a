/// <summary>
/// Currencies of the wallet; names travel in the server's JSON (CurrencyAmount.name)
/// </summary>
public enum Currency
{
    GOLD,
    CRYSTAL
}
