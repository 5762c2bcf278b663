/*
 * Serializable text look for one speaker, which holds legacy Unity Font settings and their
 * TextMesh Pro equivalents side by side.
 */
using System;
using UnityEngine;

namespace NC.Dialogs.Display
{
    [Serializable]
    public struct DialogStyle
    {
        public Font font;
        public TMPro.TMP_FontAsset font_pro;
        public FontStyle style;
        public TMPro.FontStyles style_pro;
        public Color color;
        public int size;
        public DialogSpeaker speaker;
    }
}
