/*
 * Unity component that stores a mesh filter, renderer and vertex count.
 */
using UnityEngine;

/// <summary>
/// Scene-view clicks on child objects select this object instead.
/// </summary>
[SelectionBase]
public class BlockMesh : MonoBehaviour {
    public int block = 0;
    public MeshFilter mf;
    public MeshRenderer mr;
    public int vertCount;
}
