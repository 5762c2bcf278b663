/*
 * Stores one passenger encounter for a save: the passenger id, where the meeting happened, and
 * whether a dialog was played, with its name, or the passenger was only met. The first constructor
 * works out the type from whether a dialog encounter is given; the second restores every field as
 * passed.
 */
using UnityEngine;
using NC.Dialogs;
using NC.Passengers;

[System.Serializable]
public class EncounterSave {
	[SerializeField] private eEncounterType _type;
	[SerializeField] private short _passenger_id;
	[SerializeField] private string _dialog_name;
	[SerializeField] private Vector2 _meeting_position;

	public EncounterSave(PassengerObject passenger, Vector2 meeting_position, DialogEncounter encounter = null)
	{
		if (passenger == null)
			Debug.LogError("Trying to save an encounter with non valid passenger.");
		_passenger_id = passenger.id;
		_meeting_position = meeting_position;

		if (encounter != null)
		{
			_type = eEncounterType.played;
			// A dialog encounter with no dialog still counts as played, with an empty dialog name.
			_dialog_name = encounter.dialog != null ? encounter.dialog.name : string.Empty;
		}
		else
			_type = eEncounterType.met;
	}

	public EncounterSave(short passenger_id, eEncounterType type, Vector2 meeting_position, string dialog_name)
	{
		_type = type;
		_passenger_id = passenger_id;
		_meeting_position = meeting_position;
		_dialog_name = dialog_name;
	}

	public eEncounterType type { get { return _type; }}
	public Vector2 meeting_position { get { return _meeting_position; }}
	public short passenger_id { get { return _passenger_id; }}
	public string dialog_name { get { return _dialog_name; }}
}
