/*
 * Each frame, writes into this object's Text the active UI input module and, on a new line, the
 * selected object, or "None" when nothing is selected.
 */
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DebugInputModule : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        GetComponent<Text>().text = EventSystem.current.currentInputModule.ToString();
        GetComponent<Text>().text += "\n";
        GetComponent<Text>().text += EventSystem.current.currentSelectedGameObject == null ? "None" : EventSystem.current.currentSelectedGameObject.ToString();
        
    }
}
