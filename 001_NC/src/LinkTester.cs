/*
 * Each frame, logs the ID of the TextMeshPro link under the mouse cursor on the text component of
 * this GameObject.
 */
using UnityEngine;
using TMPro;

public class LinkTester : MonoBehaviour
{
    TMP_Text _text;

    void Start()
    {
        _text = GetComponent<TMP_Text>();
    }

    void Update()
    {
        // A null camera suits an overlay canvas, and -1 means no link is under the cursor.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(_text,
                                                               Input.mousePosition,
                                                               null);
        if (linkIndex != -1)
        {
            TMP_LinkInfo linkInfo = _text.textInfo.linkInfo[linkIndex];
            string linkID = linkInfo.GetLinkID();
            Debug.Log(linkID);
        }
    }
}
