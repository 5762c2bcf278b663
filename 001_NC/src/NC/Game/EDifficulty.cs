/*
 * Difficulty levels with explicit values from zero to two; Easy is the default.
 */
using NC.Save;
using UnityEngine;

namespace NC.Game
{
    public enum EDifficulty
    {
        Easy = 0,
        Normal = 1,
        Hard = 2
    }
}
