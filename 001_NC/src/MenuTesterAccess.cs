/*
 * Removes its own game object as soon as Start runs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuTesterAccess : MonoBehaviour {
    private void Start() {
        Destroy(gameObject);
    }
}
