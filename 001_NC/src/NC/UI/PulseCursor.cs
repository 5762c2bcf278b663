/*
 * Destroys its own game object when OnPulseOver is called.
 */
using UnityEngine;

namespace NC.UI {

    public class PulseCursor : MonoBehaviour {

        private void OnPulseOver() {
            Destroy(gameObject);
        }
    }
}
