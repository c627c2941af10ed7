/// <summary>
/// Currencies an amount can be in; CurrencyText writes a tag for each.
/// </summary>
public enum CurrencyType
{
    Cash,
    Premium,
    Versus
}
