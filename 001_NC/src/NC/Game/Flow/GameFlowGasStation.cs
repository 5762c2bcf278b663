/*
 * Stops the car and shows the scene's gas station panel with the given data, then keeps the flow
 * in this state until the panel raises its leaving event, after which Update hands off to roaming.
 */
using UnityEngine;
using NC.Car;
using NC.GasStation.UI;
using NC.GasStation;
using Prompter;
using NC.Timeline;

namespace NC.Game.Flow
{
	public class GameFlowGasStation : IGameFlowState
	{
		GasStationObject _data;
		GasStationPanel _gas_station;
		bool _is_leaving;

		public GameFlowGasStation(GasStationObject data)
		{
			_data = data;
		}

		public EGameFlowState GetStateType()
		{
			return EGameFlowState.gas_station;
		}

		public void Enter()
		{
			_is_leaving = false;

			CarManager.instance.StopCar();

			_gas_station = GameObject.FindObjectOfType<GasStationPanel>();
			_gas_station.OnLeavingStation += OnLeavingStation;
			_gas_station.Show(_data);

			TimelineManager.instance.Show();
		}

		public void Exit()
		{
		}

		void OnLeavingStation()
		{
			// Unsubscribing here keeps the next Enter's subscription from stacking handlers.
			_gas_station.OnLeavingStation -= OnLeavingStation;
			_is_leaving = true;
		}

		public IGameFlowState Update()
		{
			if (_is_leaving)
			{
				return new GameFlowRoaming();
			}
			
			// Null keeps the current state.
			return null;
		}

		public void DrawGizmos()
		{
		}

		public void OnStopAsked()
		{
		}
	}
}
