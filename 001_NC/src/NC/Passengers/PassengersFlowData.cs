/*
 * Holds the project-wide passenger flow settings: a repeating sequence of tone frames, nightly
 * rules, a priority list and editor toggles. Load reads the asset once from the Resources folder
 * under "PassengersFlowData" and caches it statically, so later calls share that instance.
 * GetToneFrame maps any encounter count onto the tone sequence by wrapping around it.
 */
using UnityEngine;
using ELLEDEX.Utils;
using System.Collections.Generic;

using NC.Dialogs;

namespace NC.Passengers {

	public class PassengersFlowData: ScriptableObject {
		private const string _resource_path = "PassengersFlowData";
		private static PassengersFlowData _instance;

		[Header("Tone Flow:")]
		public List<ToneFrame> tone_flow = new List<ToneFrame>();

		[System.Serializable]
		public class ToneFrame {
			public List<ePassengerTone> tones = new List<ePassengerTone>();
		}

		[Header("Nights:")]
		public NightRules night_rules = new NightRules(new IntRange(2, 5), true, true);

		public enum eSkipMode {
			soft_skip = 0,
			force_skip = 1
		}

		[System.Serializable]
		public struct NightRules {
			public IntRange max_passengers;
			public bool dont_repeat_passenger;
			public eSkipMode dont_repeat_passenger_mode;
			public bool diversify_dialogues_length;

			/// <summary>
			/// The skip mode is not a parameter and is always set to force_skip, so the default
			/// rules use IntRange(2, 5) passengers, no repeats and diversified dialog lengths.
			/// </summary>
			public NightRules(IntRange maxPassengers, bool dontRepeatPassengers, bool diversifyDialoguesLenght) {
				max_passengers = maxPassengers;
				dont_repeat_passenger = dontRepeatPassengers;
				diversify_dialogues_length = diversifyDialoguesLenght;
				dont_repeat_passenger_mode = eSkipMode.force_skip;
			}
		}

		[Header("Priorities:")]
		public float priority_multiplier = 1f;
		public List<PassengersFlowPriority> priorities = new List<PassengersFlowPriority>();

		/// <summary>
		/// Wraps the index by repeated subtraction: with 3 frames, index 7 becomes 4, then 1, and
		/// tone_flow[1] is returned. An empty list returns null after a warning, and a negative
		/// index is not adjusted, so the list indexer throws.
		/// </summary>
		public ToneFrame GetToneFrame(int encounterIndex) {
			int count = this.tone_flow.Count;

			if(count == 0) {
				Debug.LogWarning("No ToneFrames present in PassengersFlowData");
				return null;
			}

			while(encounterIndex > count - 1) encounterIndex -= count;
			return this.tone_flow[encounterIndex];
		}

		// SINGLETON - To load Flow Data only once
		public static PassengersFlowData Load() {
			if(_instance != null) return _instance;
			_instance = Resources.Load<PassengersFlowData>(_resource_path);

			// When the asset is missing, null is returned and nothing is cached, so each later
			// call tries to load it again.
			if(_instance == null) {
				Debug.LogError("PassengersFlowData not found at path: Resources/" + _resource_path);
			}

			return _instance;
		}

		[Header("Editor:")]
		public EditorData editor = new EditorData();
		[System.Serializable]
		public class EditorData {
			public bool draw_tone_curves = true;
			public bool show_help = true;
		}
	} // public class PassengersFlowData: ScriptableObject

} // namespace NC.Passengers
