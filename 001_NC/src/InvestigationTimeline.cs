using NC.Investigation;
using UnityEngine;

/// <summary>
/// Has no behaviour yet; adding it to a scene changes nothing.
/// </summary>
public class InvestigationTimeline : MonoBehaviour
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
