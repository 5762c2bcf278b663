/*
 * Serializable state of one investigation: its id, difficulty, the accused suspect's id, and four
 * lists of per-item records keyed by string: clues with analysis state, visited points of
 * interest, suspect states and board positions. The records are plain data with public fields. The
 * save hands out its lists by reference, so callers add, remove and edit entries in place, while
 * only the id, difficulty and accused suspect id can be replaced.
 */
using System;
using System.Collections.Generic;
using NC;
using NC.Investigation;
using NC.Game;
using UnityEngine;

namespace NC.Save
{
	[Serializable]
	public class InvestigationPoIKeyData
	{
		public string key;
		public bool visited;

		public InvestigationPoIKeyData() {}
	}

	[Serializable]
	public class InvestigationClueData
	{
		public string key;
		public bool analyzed;
		public EBoardItemState state;

		public InvestigationClueData() {}
	}

	[Serializable]
	public class InvestigationBoardItemData
	{
		public string key;
		public Vector2 board_position;

		public InvestigationBoardItemData() {}
	}

	[Serializable]
	public class InvestigationSuspectData
	{
		public string id;
		public EBoardItemState state;

		public InvestigationSuspectData() {}
	}


	[Serializable]
	public class InvestigationSave
	{
		[SerializeField] string _investigation_id;
		/// <summary>
		/// Read and written through accused_suspect_id; a new save holds 0.
		/// </summary>
		[SerializeField] short _accused_suspect_d;
		/// <summary>
		/// A save built by the default constructor starts at Normal difficulty.
		/// </summary>
		[SerializeField] EDifficulty _difficulty = EDifficulty.Normal;

		/// <summary>
		/// Each list starts empty rather than null when the save is constructed.
		/// </summary>
		[SerializeField] List<InvestigationClueData> _clues = new List<InvestigationClueData>();
		[SerializeField] List<InvestigationPoIKeyData> _poi_keys = new List<InvestigationPoIKeyData>();
		[SerializeField] List<InvestigationSuspectData> _suspects = new List<InvestigationSuspectData>();
		[SerializeField] List<InvestigationBoardItemData> _board_items = new List<InvestigationBoardItemData>();

		public InvestigationSave() {}

		public string investigation_id { get { return _investigation_id; } set { _investigation_id = value; } }
		public EDifficulty difficulty { get { return _difficulty; } set { _difficulty = value;} }
		public List<InvestigationClueData> clues { get { return _clues; } }
		public List<InvestigationPoIKeyData> pois { get { return _poi_keys; } }
		public List<InvestigationSuspectData> suspects { get { return _suspects; } }
		public List<InvestigationBoardItemData> board_items { get { return _board_items; } }
		public short accused_suspect_id { get { return _accused_suspect_d; } set { _accused_suspect_d = value; } }

	}
}
