/*
 * Exposes a street MeshFilter through a public, inspector-assignable field.
 */
using UnityEngine;

namespace NC.Car
{
    public class OutsideStreet : MonoBehaviour
    {
        [SerializeField] public MeshFilter street_mesh;
    }
}
