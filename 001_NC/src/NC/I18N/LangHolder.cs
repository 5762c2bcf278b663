using System.Collections.Generic;
using UnityEngine;

namespace NC.I18N
{
    /// <summary>
    /// The localization tables the game offers, one per language.
    /// </summary>
    public class LangHolder : ScriptableObject
    {
        public List<LocalizationData> localization_datas = new List<LocalizationData>();
    }
}
