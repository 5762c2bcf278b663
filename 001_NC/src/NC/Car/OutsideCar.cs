/*
 * Destroys any object on the "Outside" layer that collides with this one, except an object named
 * "Road".
 */
using UnityEngine;

namespace NC.Car
{
    public class OutsideCar : MonoBehaviour
    {
        private void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.layer 
                == LayerMask.NameToLayer("Outside")
                && collision.gameObject.name != "Road")
            {
                GameObject.Destroy(collision.gameObject);
            }
        }
    }
}
