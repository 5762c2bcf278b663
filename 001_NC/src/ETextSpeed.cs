/// <summary>
/// Text speed choices; Normal is zero and so is the default, and the declaration order does not run
/// from slowest to fastest.
/// </summary>
public enum ETextSpeed
{
    Normal,
    Slow,
    VerySlow,
    Fast,
    VeryFast,
}
