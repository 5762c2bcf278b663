/*
 * Hides the cursor on start, waits six seconds in a coroutine, then asks LoadingTransition to load
 * the main menu scene.
 */
using UnityEngine;
using System.Collections;
using NC.Utils;

namespace NC
{
	public class Splashscreen : MonoBehaviour {
	    const float SPLASHSCREEN_DURATION = 6f;

		void Start () {
	        Cursor.visible = false;
	        StartCoroutine(NextScene());
		}
		
		IEnumerator NextScene()
		{
			yield return new WaitForSeconds(SPLASHSCREEN_DURATION);
	        LoadingTransition.instance.LoadScene(NCScenes.eScenes.mainmenu);
		}
	}
}
