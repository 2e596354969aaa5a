/// <summary>
/// Kinds of palace characters whose outfits CharacterConstructor makes
/// </summary>
public enum CharacterClassType
{
    Peasant,
    Worker
}
