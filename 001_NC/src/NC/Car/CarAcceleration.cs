/*
 * A serializable pairing of an acceleration curve with its duration, so Unity can store it as a
 * field.
 */
using System;
using UnityEngine;

namespace NC.Car
{
    [Serializable]
    public struct CarAcceleration
    {
        public AnimationCurve accel_curve;
        public float accel_duration;
    }
}
