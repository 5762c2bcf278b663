/*
 * A 2D polygon like Loop, plus a triangle list whose entries index verts three at a time; the copy
 * constructor copies both lists, and bounds and winding are recomputed only on request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class SuperLoop
{
    public List<Vector2> verts;
    /// <summary>
    /// ushort indices can address at most 65,536 vertices.
    /// </summary>
    public List<ushort> tris;
    public bool inverted;
    public Bounds bounds;

    public SuperLoop()
    {
        verts = new List<Vector2>();
        tris = new List<ushort>();
    }

    public SuperLoop(SuperLoop toCopy)
    {
        verts = new List<Vector2>(toCopy.verts.Count);
        tris = new List<ushort>(toCopy.verts.Count);

        verts.AddRange(toCopy.verts);
        tris.AddRange(toCopy.tris);
        bounds = toCopy.bounds;
        inverted = toCopy.inverted;
    }

    public int count { get => verts.Count; }

    public void CalculateBounds()
    {
        // Needs at least one vertex; the box grows by 1 on each side.
        bounds = new Bounds(verts[0], Vector3.zero);
        for (int i = 1; i < verts.Count; i++)
        {
            bounds.Encapsulate(verts[i]);
        }
        bounds.extents += Vector3.one;
    }

    public bool CalculateInverted()
    {
        float total = 0;
        for (int i = 0; i < verts.Count; i++)
        {
            Vector2 v0 = verts[i];
            Vector2 v1 = verts[(i + 1) % verts.Count];
            Vector2 v2 = verts[(i + 2) % verts.Count];

            Vector2 diff0 = v0 - v1;
            Vector2 diff1 = v1 - v2;

            float ang = Vector2.SignedAngle(diff0, diff1);
            total += ang;
        }

        // A positive total turn is counterclockwise under Unity's SignedAngle convention; an empty
        // list gives false.
        inverted = total > 0;

        return inverted;
    }

    public void Clear()
    {
        verts.Clear();
        tris.Clear();
        bounds = new Bounds();
        inverted = false;
    }
}
