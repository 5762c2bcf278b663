/// <summary>
/// Supported languages, which DialogI18N uses to tag the language of each dialog.
/// </summary>
public enum eLanguage
{
    fra,
    eng,
    jap,
    ger,
}
