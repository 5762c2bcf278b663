/*
 * Each time the left mouse button is released, creates a child copy of the prefab at the mouse's
 * screen position.
 */
using UnityEngine;

public class PulseInstance : MonoBehaviour {
    public GameObject prefab;

    private void Start() {
    }

    private void Update() {
        if (Input.GetMouseButtonUp(0)) {
            var go = Instantiate(prefab, transform);
            go.transform.position = Input.mousePosition;
        }
    }
}
