using UnityEngine;

namespace MM
{
    public static class MathUtils
    {
        /// <summary>
        /// Angle in degrees of the direction from "from" to "to", counter-clockwise from the x
        /// axis: (0,0) to (0,1) gives 90.
        /// </summary>
        public static float AngleInDeg(Vector2 from, Vector2 to)
        {
            return Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg;
        }
    }
}
