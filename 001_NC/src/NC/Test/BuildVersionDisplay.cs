/*
 * On start, puts BuildVersion.version into the attached Text.
 */
using UnityEngine;
using UnityEngine.UI;
using NC.Utils;

namespace NC.Test
{
	[RequireComponent(typeof(Text))]
	public class BuildVersionDisplay : MonoBehaviour
	{
		void Start()
		{
		    GetComponent<Text>().text = BuildVersion.version;
		}
	}
}
