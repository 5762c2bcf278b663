/*
 * Tuning asset for the car, created through the asset menu and read through the Configurator's
 * game properties. Its acceleration and deceleration entries supply the curve and the duration
 * used by the starting and stopping car states when they are entered.
 */
using UnityEngine;

namespace NC.Car {
    [CreateAssetMenu(fileName = "CarProperties", menuName = "Night Call/Car Properties")]
    public class CarProperties : ScriptableObject {
        // Speed when overlay dialog is present
        public float dialog_speed;
        // Speed when roaming
        public float roaming_speed;

        public CarAcceleration acceleration;
        public CarAcceleration deceleration;

        public float stop_distance;

        // INPUT: car direction
        [Header("Input: car direction")]
        public int max_node_per_fetch;
        public float fetch_angle;

        public float min_distance_before_fetch;
        public float delay_before_fetch;

        public float min_fetch_distance;
        public float max_fetch_distance;

        public float teleport_ratio_trigger;
    }
}
