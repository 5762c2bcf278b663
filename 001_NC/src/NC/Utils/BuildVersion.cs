using UnityEngine;

namespace NC.Utils
{
	/// <summary>
	/// The build version held by the "BuildVersion" BuildVersionData asset, as major.minor.patch.
	/// </summary>
	public static class BuildVersion
	{
		public static string version
		{
			get
			{
				BuildVersionData data = Resources.Load<BuildVersionData>("BuildVersion");
				return data != null ? data.ToString() : string.Empty;
			}
		}
	}
}
