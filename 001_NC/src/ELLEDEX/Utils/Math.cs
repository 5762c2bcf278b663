using UnityEngine;

namespace ELLEDEX.Utils
{
	//=============================================================================
	// Static class, use to store useful math functions
	//=============================================================================
	public static class Math
	{
		//=============================================================================
		// Return the diff between val and the closest range 
		//=============================================================================
		public static float ClampDiff(float min, float max, float val)
		{
		    // Distance outside [min, max]. With min 0 and max 10, a val of -3 gives 3, 12 gives 2,
		    // and anything from 0 to 10 gives 0.
		    if (val < min)
		        return Mathf.Abs(min - val);
		 
		    if (val > max)
		        return Mathf.Abs(val - max);
		 
		    return 0;
		}
	}
}
