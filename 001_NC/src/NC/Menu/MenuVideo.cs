/*
 * Component that exposes two video players to the Unity inspector, with no code acting on them.
 */
using UnityEngine;
using UnityEngine.Video;

namespace NC.Menu
{
    public class MenuVideo : MonoBehaviour
    {
        [SerializeField] private VideoPlayer _loop_video;
        [SerializeField] private VideoPlayer _loading_video;
    }
}
