/*
 * Declares a serializable MonoBehaviour whose only member is an empty parameterless constructor.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class LoopGenerator : MonoBehaviour
{
    public LoopGenerator()
    {
    }
}
