/*
 * Rotates page assets across three pages in response to the turning page's events. When a turn
 * starts, the middle page takes the right page's recto and a random verso. The swaps then refill
 * the right recto with a random page and copy the middle verso to the left page.
 */
using UnityEngine;

namespace NC.Notebook
{
	public class NotebookLogic : MonoBehaviour
	{
		[SerializeField] private NotebookPage	 	 _left_page;
		[SerializeField] private NotebookPage	 	 _right_page;
		[SerializeField] private NotebookPage	 	 _mid_page;
		[SerializeField] private NotebookTurningPage _turning_page;
		[SerializeField] private NoteBookPageScript[] _pages;

		void Start ()
		{
			_turning_page.OnPageTurnStarted += OnPageTurnStarted;
			_turning_page.OnSwapLeftStatic += OnSwapLeftStatic;
			_turning_page.OnSwapRightStatic += OnSwapRightStatic;

			_left_page.UpdatePageDef( GetRandomPage(), GetRandomPage() );
			_right_page.UpdatePageDef( GetRandomPage(), GetRandomPage() );
		}

		void OnPageTurnStarted ( )
		{
			_mid_page.UpdatePageRectoDef( _right_page.recto );
			_mid_page.UpdatePageVersoDef( GetRandomPage() );
		}

		void OnSwapRightStatic ( )
		{
			_right_page.UpdatePageRectoDef( GetRandomPage() );
		}

		void OnSwapLeftStatic ( )
		{
			_left_page.UpdatePageVersoDef( _mid_page.verso );
		}

		NoteBookPageScript GetRandomPage ( )
		{
			// Random.Range with int arguments excludes the upper bound, so the index always falls
			// inside the array; _pages needs at least one entry.
			return _pages[Random.Range( 0, _pages.Length )];
		}
	}
}
