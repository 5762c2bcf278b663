using System.Collections.Generic;
using System.Linq;
using NC.Map.Navigation;
using Pathfinding;
using UnityEngine;

namespace NC.Extensions
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The path of names from the root down to t, e.g. "Canvas/Panel/Title".
        /// </summary>
        public static string GetHierarchy(this Transform t)
        {
            return t.parent == null ? t.name : t.parent.GetHierarchy() + "/" + t.name;
        }

        /// <summary>
        /// The road nodes of a found path; a failed path gives an invalid NavigationPath.
        /// </summary>
        public static NavigationPath ToNavigationPath(this Path path)
        {
            return new NavigationPath(path.path.Select(MapNavigator.instance.GetNode).ToArray());
        }

        /// <summary>
        /// Shuffles the list in place (Fisher-Yates, with UnityEngine.Random).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }
    }
}
