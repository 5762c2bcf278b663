/*
 * Spreads a 0-1 slider over the children's "_Amount" values: earlier children get 1, one child
 * gets a partial amount, and the rest get 0.
 */
using UnityEngine;

public class BuildingTester : MonoBehaviour
{
	public void SetRatio(float slider)
	{
		int childCount = transform.childCount;
		float adj = childCount * slider;
		int fullyConstructedChunks = Mathf.FloorToInt(adj);
		float partiallyConstructedPercent = adj - fullyConstructedChunks;
		for (int i = 0; i < childCount; i++)
		{
			// With 4 children and a slider of 0.6, adj is 2.4, so the amounts are 1, 1, 0.4 and 0.
			float amount = (i < fullyConstructedChunks) ? 1.0f :
							(i == fullyConstructedChunks) ? partiallyConstructedPercent : 0.0f;
			transform.GetChild(i).GetComponent<MeshRenderer>().material.SetFloat("_Amount", amount);
		}
	}
}
