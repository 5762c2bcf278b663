/*
 * Reveals a TextMeshPro text line by line by writing alpha straight into its mesh vertex colors,
 * leaving the text itself unchanged. Each UpdateLineDisplay call takes a progress ratio and gives
 * every line an equal slice of it.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using NC.Accessibility;

namespace NC.Dialogs.Display
{
    public class DialogTextLineDisplay : MonoBehaviour
    {
        public System.Action OnTextSwapReached;
        public System.Action OnAnimationOver;

        TextMeshProUGUI _text_mesh;

        void Start()
        {
            _text_mesh = GetComponent<TextMeshProUGUI>();
        }

        void OnDisable()
        {
        }

        public void UpdateLineDisplay(float ratio, float final_alpha)
        {
            TMP_TextInfo textInfo = _text_mesh.textInfo;
            int lineCnt = textInfo.lineCount;
            TMP_LineInfo[] lines = _text_mesh.textInfo.lineInfo;

            for (int i = 0; i < lineCnt && i < lines.Length; ++i)
            {
                int first_char = lines[i].firstCharacterIndex;
                int last_char = lines[i].lastCharacterIndex;

                for (int j = first_char; j <= last_char; ++j)
                {
                    int materialIndex = textInfo.characterInfo[j].materialReferenceIndex;
                    Color32[] colors = textInfo.meshInfo[materialIndex].colors32;
                    int vIndex = textInfo.characterInfo[j].vertexIndex;

                    // Invisible characters such as spaces have no quad to color, so they are
                    // skipped.
                    if (!textInfo.characterInfo[j].isVisible)
                    {
                        continue;
                    }

                    float f = 1.0f / lineCnt;
                    float offset = f * i;

                    var col = colors[vIndex];
                    col.a = (byte)(255.0f * Mathf.Clamp((ratio - offset) / f, 0.0f, final_alpha));

                    // Each visible character is a quad of four vertices starting at vertexIndex,
                    // and all four get the same color.
                    colors[vIndex] = col;
                    colors[vIndex + 1] = col;
                    colors[vIndex + 2] = col;
                    colors[vIndex + 3] = col;
                }
            }

            // Sends only the changed colors to the mesh.
            _text_mesh.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
        }
    }

}
