using UnityEngine;
using NC.Inputs;
using UnityEngine.UI;

/// <summary>
/// Shows the raw cursor position from the game's input actions, refreshed every frame.
/// </summary>
public class CoordDebug : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        GetComponent<Text>().text = InputManager.instance.Actions.GetPosition().ToString();
    }
}
