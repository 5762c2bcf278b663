/*
 * Destroys the whole GameObject holding this component as soon as it wakes.
 */
using UnityEngine;

public class PlatformSpecific : MonoBehaviour
{
    private void Awake()
    {
        Destroy(this.gameObject);
    }
}
