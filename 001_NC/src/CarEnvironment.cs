/*
 * Data asset that describes an environment: a background material and a list of layers. Each layer
 * has a distance, a frequency and the pieces it may place. It holds no logic, and new entries take
 * the defaults shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CarEnvironment : ScriptableObject
{
    [Serializable]
    public class GeneratedPiece
    {
        public int Slots = 1;
        public GameObject[] Piece;
        public Sprite[] Sprite;
        public AnimationCurve Presence;
        public bool FollowGroundNormal;
        public bool CanIntersectRoad;
        public float Scale = 1.0f;
        public bool InstantiateLeft = true;
        public bool InstantiateRight = true;
    }
    
    [Serializable]
    public class Layer
    {
        public float Distance = 6.0f;
        public float Frequency = 1.0f;
        
        public List<GeneratedPiece> Pieces;
    }
    
    public Material Background;
    public List<Layer> Layers;
}
