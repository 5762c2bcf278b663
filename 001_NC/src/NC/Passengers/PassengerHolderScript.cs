/*
 * A ScriptableObject asset that holds the passenger list and looks a passenger up by id with a
 * linear scan that returns the first match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NC.Passengers
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "NewPassengerHolder", menuName = "Night Call/PassengerHolder")]
    public class PassengerHolderScript : ScriptableObject
    {
        public List<PassengerObjectScript> available_passengers;

        public PassengerObjectScript GetPassengerById(int id)
        {
            for (int i = 0; i < available_passengers.Count; i++) {
                if (available_passengers[i].id == id) return available_passengers[i];
            }

            // An unknown id logs an error and returns null, so callers must check the result.
            Debug.LogError("Unable to find passenger with ID " + id + " in passenger holder.");
            return null;
        }
    }
}
