/*
 * A closed 2D polygon with a cached bounding box and a winding flag, both computed only on
 * request; the copy constructor copies the point list into a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class Loop
{
    public List<Vector2> verts;
    public bool inverted;
    public Bounds bounds;

    public Loop()
    {
        verts = new List<Vector2>();
    }

    public Loop(Loop toCopy)
    {
        verts = new List<Vector2>(toCopy.verts.Count);

        verts.AddRange(toCopy.verts);
        bounds = toCopy.bounds;
        inverted = toCopy.inverted;
    }

    public int count { get => verts.Count; }

    public void CalculateBounds()
    {
        // Needs at least one vertex; the box then grows by 1 on each side, so the z extents become
        // 1.
        bounds = new Bounds(verts[0], Vector3.zero);
        for (int i = 1; i < verts.Count; i++)
        {
            bounds.Encapsulate(verts[i]);
        }
        bounds.extents += Vector3.one;
    }

    public bool CalculateInverted()
    {
        // Sums the signed turns at every vertex, wrapping around; an empty loop gives 0 and false.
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

        inverted = total > 0;

        return inverted;
    }

    public void Clear()
    {
        verts.Clear();
        bounds = new Bounds();
        inverted = false;
    }
}
