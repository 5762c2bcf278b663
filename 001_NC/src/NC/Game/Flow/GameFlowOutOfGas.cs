/*
 * Handles the car running out of gas. The constructor picks the nearest gas station, and Enter
 * stops the car and plays an out-of-gas narrative. The dialog's end callback chooses the exit. On
 * the last night Update returns GameFlowGameOver. Otherwise a fade warps the car to the station
 * and refills part of the tank at a penalty price, and after a one second delay Update returns
 * GameFlowRoaming.
 */
using NC.Car;
using NC.Dialogs;
using NC.Dialogs.Display;
using NC.GasStation;
using NC.GasStation.UI;
using NC.Map;
using NC.Map.UI;
using NC.Map.Visualizer;
using NC.Save;
using NC.Timeline;
using NC.UI;
using NC.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace NC.Game.Flow {
	public class GameFlowOutOfGas : IGameFlowState {

        DialogDisplay _dialog_display = null;
		GasStationObject _closest_station;
		Node _closest_node = null;
		bool _go_back_roaming = false;
        bool _go_game_over = false;
		float _cooldown = 0f;

		/// <summary>
		/// Nearest by straight-line distance from the car; strict less-than keeps the first station
		/// on ties. Stations at 12 and 7 units pick the one at 7; an empty list leaves both fields
		/// null.
		/// </summary>
		public GameFlowOutOfGas(DialogDisplay dialog_display, List<GasStationIcon> stations) {
            _dialog_display = dialog_display;
			float min_distance = float.MaxValue;
			foreach (var station_icon in stations) {
				float distance = Vector3.Distance(station_icon.node.game_position, CarManager.instance.GetPosition());
				if (distance < min_distance) {
					_closest_node = station_icon.node;
					_closest_station = station_icon.gas_station;
					min_distance = distance;
				}
			}
		}

		public virtual EGameFlowState GetStateType() {
			return EGameFlowState.roaming_radio;
		}

		public virtual void Enter() {
			_go_back_roaming = false;
			CarManager.instance.StopCar();
			MapVisualizer.instance.ReleaseCamControl();

            if(SaveManager.instance.current_save.current_night.is_the_last_night) {
                TimelineManager.instance.Hide();
                GasTankPanel.instance.Hide();

                TextAsset text = Configurator.instance.game_props.narrative_texts.GetOutOfGasNarrative(true);
                _dialog_display.StartDialogExternal(text, string.Empty, OnDialogOverGameOver);
            }
            else {
                TextAsset text = Configurator.instance.game_props.narrative_texts.GetOutOfGasNarrative(false);
                _dialog_display.StartDialogExternal(text, string.Empty, OnDialogOver);
            }
		}

		private void OnDialogOver() {
			GameFlow.instance.FadeInOut(() => {
				if (_closest_node != null) {
					CarManager.instance.WarpToNode(_closest_node);
				}
				// Refill gas with penalty
				float gas_refill = Configurator.instance.game_props.gas_station_props.max_gas * Configurator.instance.game_props.money_props.gas_auto_refill_ratio;
				// With max_gas 100 and a 0.5 refill ratio the refill is 50 units; at a night price
				// of 2 and a penalty of 1.5 the charge is 50 × 2 × 1.5 = 150. The tank is set only
				// when SpendMoney succeeds.
				float price = gas_refill * _closest_station.GetGasPriceForCurrentNight() * Configurator.instance.game_props.money_props.gas_auto_refill_penalty;
				if (SaveManager.IsLoaded && SaveManager.instance.current_save.SpendMoney(price, EMoneyCategory.Gas)) {
					SaveManager.instance.current_save.gas = gas_refill;
				}
				WalletPanel.instance.AddToWallet(-price);
				GasTankPanel.instance.UpdateDisplay();
				_go_back_roaming = true;
				// The delay that Update counts down before going back to roaming.
				_cooldown = 1f;
			});
		}

        private void OnDialogOverGameOver() {
            _go_game_over = true;
        }

		public IGameFlowState Update() {
			if (_go_back_roaming) {
				if (_cooldown > 0f) {
					_cooldown -= Time.deltaTime;
				} else { 
					return new GameFlowRoaming();
				}
			}

            if (_go_game_over) {
                return new GameFlowGameOver(false);
            }

			return null;
		}

		public virtual void Exit() {

		}

		public virtual void DrawGizmos() {

		}

		public void OnStopAsked() {}
    }
}
