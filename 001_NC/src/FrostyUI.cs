using UnityEngine;
using TMPro;

/// <summary>
/// Both Unity callbacks are empty, so this component adds no per-frame work.
/// </summary>
public class FrostyUI : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
