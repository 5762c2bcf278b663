/*
 * Drives the final ride with the accused suspect and the ending that follows. The constructor
 * builds the route mesh for the path to the destination. Enter sends the car along that path at
 * dialog speed and plays the suspect's climax encounter. When the climax ends, a nonzero
 * _got_killed variable sends the player to the main menu. Otherwise Update, once, swaps in the cop
 * and plays the investigation's cop ending dialog, whose end loads the ending scene. Update never
 * returns a next state, so this state ends only through those scene loads.
 */
using NC.Cameras;
using NC.Car;
using NC.Dialogs;
using NC.I18N;
using NC.Investigation;
using NC.Map;
using NC.Map.Navigation;
using NC.Map.Visualizer;
using NC.Passengers;
using NC.Save;
using NC.Timeline;
using NC.UI;
using NC.Utils;
using System;
using System.Linq;
using UnityEngine;

namespace NC.Game.Flow {
	public class GameFlowGameOutro : IGameFlowState {
		PassengerObjectScript _accused_suspect = null;
		PassengerEncounter _climax_encounter = null;
		DialogEncounter _dialog_encounter = null;
		bool _climax_over = false;
		bool _cop_ending = false;
		NavigationPathMeshGenerator _path_mesh_generator = null;
		NavigationPath _path = null;

		public GameFlowGameOutro(NavigationPath path_to_dest) {
			_path = path_to_dest;
			_path_mesh_generator = new NavigationPathMeshGenerator(_path, CarManager.instance.transform.parent, Configurator.instance.game_props.map_agent_props.path_material);
			CarManager.instance.SetPathMeshGenerator(_path_mesh_generator);
		}

		public EGameFlowState GetStateType() {
			return EGameFlowState.game_outro;
		}

		public void Enter() {
			MapVisualizer.instance.ReleaseCamControl();
			TimelineManager.instance.Hide();
			NC.Roaming.UI.RoamingPanel.instance.Hide();
			GasTankPanel.instance.Hide();
			MapVisualizer.instance.cam_controller.StartObjectTracking(CarManager.instance, 0.85f);
			ViewportResizer.instance.ShowCar(ViewportResizer.TransitionType.DialogStart);
			_cop_ending = false;
			_climax_over = false;

			// With no suspect or no climax encounter, Enter logs and returns before the dialog
			// starts, so OnClimaxOver never runs and Update keeps returning null.
			_accused_suspect = PassengerObject.GetScript(SaveManager.instance.current_save.investigation.accused_suspect_id);
			if (_accused_suspect == null) {
				Debug.LogError($"GameFlow Game Outro can't find a valid accused suspect.");
				return;
			}

			_climax_encounter = null;
			// Takes the first encounter flagged as climax; any later ones are ignored.
			for(int i=0; i<_accused_suspect.encounters.Count; i++) {
				if (_accused_suspect.encounters[i].is_climax) {
					_climax_encounter = _accused_suspect.encounters[i];
					break;
				}
			}

			if(_climax_encounter == null) {
				Debug.LogError($"Accused suspect ({_accused_suspect.name}) has no climax scene.");
				return;
			}

			// Create a path for CarManager based on dest node
			CarManager.instance.PlanTravel(_path, false);
			CarManager.instance.SetMaxSpeed(Configurator.instance.game_props.car_props.dialog_speed);

			// Create a dialog encounter for CarPassenger
			bool is_first_meeting = !SaveManager.instance.current_save.HasMetPassenger(_accused_suspect.id);
			_dialog_encounter = new DialogEncounter(new PassengerObject(_accused_suspect), _climax_encounter, is_first_meeting);
			CarPassenger.instance.Play(_dialog_encounter, LocalizationManager.instance.current_language, OnClimaxOver);

		}

		private void OnClimaxOver() {
			// Update DialogVariable list in the save to make it easier to check in this scene
			var variables = SaveManager.instance.current_save.dialog_variables;
			// Matches the name case-insensitively and only with a nonzero value; the variable is
			// removed from the save's list before the menu loads.
			var dying_variable = variables.Where(v => v.name.ToLower() == "_got_killed" && v.value != 0).FirstOrDefault();
			if (dying_variable != null) {
				variables.Remove(dying_variable);
				LoadingTransition.instance.LoadScene(NCScenes.eScenes.mainmenu);
			}
			else {
				_climax_over = true;
			}
		}

		/// <summary>
		/// Passed as the end callback of the cop dialog, by which time _cop_ending is true. So the
		/// investigation is marked completed and the common data saved before the ending scene
		/// loads.
		/// </summary>
		private void LoadEndingScene() {
			if (_cop_ending) {
				// This is called on the end of the dynamic ending.
				CommonDataManager.SetCompletedInvestigation(SaveManager.instance.current_save.investigation.investigation_id, true);
				CommonDataManager.Save();
			}
			LoadingTransition.instance.LoadScene(NCScenes.eScenes.ending_scene);
		}

		public void Exit() {
			if(_path_mesh_generator != null) {
				_path_mesh_generator.Clear();
				_path_mesh_generator = null;
			}
		}

		public IGameFlowState Update() {
			// _climax_over stays true, so _cop_ending is what keeps the cop dialog from starting
			// again on later frames.
			if (_climax_over && !_cop_ending) {
				_cop_ending = true;

				CarPassenger.instance.DetachPassenger();

				PassengerObjectScript cop = Configurator.instance.game_props.cop_object;
				PassengerEncounter cop_encounter = cop.GetEncounterByDialog(InvestigationManager.instance.investigation.cop_ending_dialog);

				_dialog_encounter = new DialogEncounter(new PassengerObject(cop), cop_encounter, false);
				CarPassenger.instance.Play(_dialog_encounter, LocalizationManager.instance.current_language, LoadEndingScene);
			}

			return null; 
		}

		public void DrawGizmos() {}

        public void OnStopAsked() {}
    }
}
