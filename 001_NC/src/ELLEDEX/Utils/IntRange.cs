using System;

namespace ELLEDEX.Utils
{
    /// <summary>
    /// An int interval, bounds included.
    /// </summary>
    [Serializable]
    public struct IntRange
    {
        public int min;
        public int max;

        public IntRange(int min, int max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
