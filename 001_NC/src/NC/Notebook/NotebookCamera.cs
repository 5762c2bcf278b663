/*
 * Forces the attached camera to a fixed aspect every frame, in the editor too.
 */
using UnityEngine;

namespace NC.Notebook
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class NotebookCamera : MonoBehaviour
    {
        void Update()
        {
            GetComponent<Camera>().aspect = 0.65444F;
        }        
    }
}
