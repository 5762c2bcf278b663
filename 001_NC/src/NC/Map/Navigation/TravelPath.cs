/*
 * Every frame passes the car's world position and the game time to this renderer's material,
 * fetched once in Start, as _CarPosition and _TimeValue.
 */
using NC.Car;

using UnityEngine;
using UnityEngine.Rendering;
using ELLEDEX.Utils;

namespace NC.Map.Navigation
{
    [RequireComponent( typeof( MeshRenderer ) )]
    public class TravelPath : MonoBehaviour
    {
        private Material _mat;

        private void Start()
        {
            _mat = GetComponent<MeshRenderer>().sharedMaterial;
        }

        private void Update()
        {
            _mat.SetVector( "_CarPosition", CarManager.instance.GetWorldPosition() );

            _mat.SetFloat( "_TimeValue", TimeManager.instance.game_time );
        }
    }
}
