/*
 * Boot-scene component that checks the screen resolution in Awake. In Start it hands the first
 * scene to LoadingTransition and removes only itself, leaving its GameObject in place.
 */
using UnityEngine;
using ELLEDEX.Utils;

namespace NC.Utils
{
	public class BootBehaviour : MonoBehaviour
	{
		[SerializeField] private SceneField _first_scene;

		void Awake()
		{
			ResolutionSanityCheck();
		}

		void Start()
		{
			LoadingTransition.instance.LoadScene(_first_scene);

			Destroy(this);
		}

		private void ResolutionSanityCheck()
		{
			// A width or height of 1 is treated as invalid. The first reported resolution is then
			// applied fullscreen, or 1920x1080 if none is listed.
			if(Screen.currentResolution.width == 1 || Screen.currentResolution.height == 1)
			{
				Debug.LogError("Weird resolution detected... "+ Screen.currentResolution.width + "x" + Screen.currentResolution.height + ".  Applying default");
				if(Screen.resolutions.Length > 0)
				{
					var res = Screen.resolutions[0];
					Screen.SetResolution(res.width, res.height, true);
				}
				else
				{
					Screen.SetResolution(1920, 1080, true);
				} 
			}
		}
	}
}
