/*
 * Asset that holds the texture drawn on one face of a notebook page.
 */
using UnityEngine;

namespace NC.Notebook
{
	[CreateAssetMenu( fileName = "NewNotebookPage", menuName = "Night Call/Notebook Page")]
	public class NoteBookPageScript : ScriptableObject
	{
		public Texture texture;
	}
}
