/*
 * Keeps one static pool of cleared lists per element type: GetList reuses the most recently
 * returned list or makes a new one, and ReturnList clears a list before storing it.
 */
using System.Collections.Generic;


public static class ListPool<T>
{
	private static List<List<T>> pool = new List<List<T>>();

	public static List<T> GetList()
	{
		if (pool.Count == 0)
		{
			return new List<T>();
		}
		return pool.Pop();
	}

	public static void ReturnList(List<T> list)
	{
		list.Clear();
		pool.Add(list);
	}
}

public static class ListExtension
{
	public static void ReturnToListPool<T>(this List<T> list)
	{
		ListPool<T>.ReturnList(list);
	}

	/// <summary>
	/// On an empty list this returns default(T) rather than throwing.
	/// </summary>
	public static T Pop<T>(this List<T> list)
	{
		if (list.Count == 0)
		{
			return default;
		}
		int i = list.Count - 1;
		T result = list[i];
		list.RemoveAt(i);
		return result;
	}
}
