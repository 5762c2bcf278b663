/*
 * An asset that holds version numbers and a commit hash. ToString gives "major.minor.patch", such
 * as 1.4.2, and ToStringWithCommit adds a space and the hash.
 */
using UnityEngine;

namespace NC.Utils
{
	[CreateAssetMenu(fileName = "BuildVersion", menuName = "Night Call/Build Version")]
	public class BuildVersionData : ScriptableObject
	{
		public int major;
		public int minor;
		public int patch;
		public string commit_hash;

		public override string ToString()
		{
		    return string.Format("{0}.{1}.{2}", major, minor, patch);
		}

		public string ToStringWithCommit()
		{
		    return this.ToString() + " " + commit_hash;
		}
	}
}
