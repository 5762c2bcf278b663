/*
 * Contract for one car state whose Update returns an ICarState, which lets one state pass control
 * to another.
 */
using UnityEngine;

namespace NC.Car
{
    public interface ICarState
    {
        bool IsTraveling();
        float GetSpeedRatio();
        void SetSpeed(float desired_speed);
        ICarState Update();
        void Enter();
        void Exit();
    }
}
