/*
 * A serializable entry that links an art id to a prefab and its rotation.
 */
using System;
using UnityEngine;

namespace NC.Investigation
{
    [Serializable]
    public struct DeskItemPrefab
    {
        public string art_id;
        public GameObject prefab;
        public Vector3 rotation;
    }
}
