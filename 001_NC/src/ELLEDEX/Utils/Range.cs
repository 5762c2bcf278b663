/*
 * Holds a closed float interval and tests whether a value lies within it.
 */
using System;

namespace ELLEDEX.Utils
{
    /// <summary>
    /// A float interval, bounds included.
    /// </summary>
    [Serializable]
    public struct Range
    {
        public float min;
        public float max;

        public Range(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        public bool Contains(float value)
        {
            // Both ends count: with min 1 and max 2, Contains(1) and Contains(2) are true.
            return value >= min && value <= max;
        }
    }
}
