using UnityEngine;

/// <summary>
/// One building of HouseGenerator: the outline it stands on and the mesh built from it, drawn with
/// its own material.
/// </summary>
public class House : MonoBehaviour
{
    private MeshFilter mf;
    private MeshRenderer mr;

    public SuperLoop loop { get; private set; }

    private void Awake()
    {
        mf = gameObject.AddComponent<MeshFilter>();
        mr = gameObject.AddComponent<MeshRenderer>();
        mf.sharedMesh = new Mesh();
    }

    public void SetLoop(SuperLoop loop)
    {
        this.loop = loop;
    }

    public void SetMaterial(Material material)
    {
        mr.sharedMaterial = material;
    }

    public Mesh GetMesh()
    {
        return mf.sharedMesh;
    }
}
