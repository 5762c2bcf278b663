/*
 * Models the car's speed as a small state machine whose states run Stopped, Starting, Started,
 * Stopping and back to Stopped. SetSpeed only records a desired speed on the current state. On the
 * next Update that state returns its successor or null, and the machine calls Exit on the old
 * state and Enter on the new one before returning the new state's speed ratio. Starting and
 * Stopping read their acceleration data and start time in Enter, and several states set triggers
 * on the car_interior sound that the constructor registers and starts.
 */
using ELLEDEX.Utils;
using NC.Music;
using UnityEngine;

namespace NC.Car {
    public class CarStateMachine {
        private ICarState _current_state;

        /// <summary>
        /// Only Starting and Started count as traveling, so this becomes false as soon as a stop
        /// request moves the machine into Stopping.
        /// </summary>
        public bool is_traveling {
            get { return _current_state == null ? false : _current_state.IsTraveling(); }
        }

        /// <summary>
        /// The first state is created without a call to Enter; its desired speed starts at the
        /// default 0.
        /// </summary>
        public CarStateMachine() {
            _current_state = new CarStateStopped();

            MusicManager.instance.AddSound("car_interior", Configurator.instance.game_props.sound_props.car_interior_ref);

            MusicManager.instance.PlayWithDelay("car_interior", 4f);
            MusicManager.instance.SetTrigger("car_interior", "Amb_Car_TriggerControl", 0.5f);
            MusicManager.instance.SetTrigger("car_interior_dyn", "Amb_Car_RainControl", 0.2f);
        }

        public void Destroy() {
            MusicManager.instance.StopSound("car_interior");
            _current_state = null;
        }

        /// <summary>
        /// Only the last value set before Update counts. Example: SetSpeed(0f) followed by
        /// SetSpeed(1f) in one frame leaves a Started car running, since Update sees a desired
        /// speed of 1.
        /// </summary>
        public void SetSpeed(float speed) {
            if (_current_state != null) {
                _current_state.SetSpeed(speed);
            }
        }

        public float Update() {
            // After Destroy the state is null, so Update returns 0 and SetSpeed is ignored.
            if (_current_state == null) {
                return 0f;
            }

            ICarState newState = _current_state.Update();

            if (newState != null) {
                if (_current_state != null) { _current_state.Exit(); }

                _current_state = newState;
                _current_state.Enter();
            }

            return _current_state.GetSpeedRatio();
        }
    }
    public class CarStateStarted : ICarState {
        private float _current_speed;
        private float _desired_speed;

        /// <summary>
        /// Keeps the speed reached at the end of the acceleration curve as a fixed ratio.
        /// </summary>
        public CarStateStarted(float current_speed) {
            _current_speed = current_speed;
            _desired_speed = current_speed;
        }

        public void Enter() { }
        public void Exit() { }

        public float GetSpeedRatio() {
            return _current_speed;
        }

        public void SetSpeed(float desired_speed) {
            _desired_speed = desired_speed;
        }

        public bool IsTraveling() {
            return true;
        }

        public ICarState Update() {
            // Only an exact 0 leaves this state; any other desired speed keeps the current speed.
            if (_desired_speed == 0f) {
                return new CarStateStopping(_current_speed);
            }

            if (_desired_speed != _current_speed) {
                // Speed changed...
            }

            return null;
        }
    }
    public class CarStateStarting : ICarState {
        private float _desired_speed;
        private float _current_speed;
        private float _start_time;

        private CarAcceleration _car_accel;

        public CarStateStarting(float current_speed, float desired_speed) {
            _current_speed = current_speed;
            _desired_speed = desired_speed;
        }

        public void Enter() {
            _start_time = TimeManager.instance.game_time;
            _car_accel = Configurator.instance.game_props.car_props.acceleration;
            MusicManager.instance.SetTrigger("car_interior", "Amb_Car_TriggerControl", 1.2f);
        }

        public void Exit() { }

        public float GetSpeedRatio() {
            return _current_speed;
        }

        public bool IsTraveling() {
            return true;
        }

        public void SetSpeed(float desired_speed) {
            _desired_speed = desired_speed;
        }

        public ICarState Update() {
            if (_desired_speed == 0f) {
                return new CarStateStopping(_current_speed);
            }

            if (_desired_speed > 0f) {
                float current_time = TimeManager.instance.game_time;
                // Progress is the game time elapsed since Enter divided by accel_duration, clamped
                // to 0–1, and the speed is the curve value at that point. Example: with a 2 s
                // duration, 1 s after Enter delta is 0.5 and the speed is the curve at 0.5; at
                // delta 1 the state hands over to Started.
                float delta = (current_time - _start_time) / _car_accel.accel_duration;

                delta = Mathf.Clamp(delta, 0f, 1f);

                _current_speed = _car_accel.accel_curve.Evaluate(delta);

                if (delta == 1f) {
                    return new CarStateStarted(_current_speed);
                }
            }

            return null;
        }
    }
    public class CarStateStopped : ICarState {
        private float _desired_speed;

        public CarStateStopped() {
        }

        /// <summary>
        /// Enter and Exit both clear the desired speed, so a desired speed recorded before entering
        /// is dropped.
        /// </summary>
        public void Enter() {
            _desired_speed = 0f;
        }

        public void Exit() {
            _desired_speed = 0f;
        }

        public float GetSpeedRatio() {
            return 0f;
        }

        public bool IsTraveling() {
            return false;
        }

        public void SetSpeed(float desired_speed) {
            _desired_speed = desired_speed;
        }

        public ICarState Update() {
            // Any positive desired speed starts acceleration from 0.
            if (_desired_speed > 0f) {
                return new CarStateStarting(0f, _desired_speed);
            }

            return null;
        }
    }
    public class CarStateStopping : ICarState {
        private float _current_speed;
        private float _desired_speed;

        private CarAcceleration _deccel;

        private float _start_time;

        public CarStateStopping(float current_speed) {
            _current_speed = current_speed;
            _desired_speed = 0f;
        }

        public void Enter() {
            _deccel = Configurator.instance.game_props.car_props.deceleration;
            _start_time = TimeManager.instance.game_time;
            MusicManager.instance.SetTrigger("car_interior", "Amb_Car_TriggerControl", 2.7f);
        }

        public void Exit() { }

        public bool IsTraveling() {
            return false;
        }

        public float GetSpeedRatio() {
            return _current_speed;
        }

        public void SetSpeed(float desired_speed) {
            _desired_speed = desired_speed;
        }

        public ICarState Update() {
            if (_desired_speed == 0f) {
                float current_time = TimeManager.instance.game_time;
                // Uses the same timing as Starting, but on the deceleration curve; reaching delta
                // 1 hands over to Stopped.
                float delta = (current_time - _start_time) / _deccel.accel_duration;

                delta = Mathf.Clamp(delta, 0f, 1f);

                _current_speed = _deccel.accel_curve.Evaluate(delta);

                if (delta == 1f) {
                    return new CarStateStopped();
                }
            } else {
                return new CarStateStarting(_current_speed, _desired_speed);
            }

            return null;
        }
    }
}
