/*
 * Serializable holder of one sector's loops, inverted loops and bounds; the constructor keeps the
 * given lists themselves, so later changes to them show through the read-only properties.
 */
using NC;

using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UIElements;

[System.Serializable]
public class SuperLoopSector
{
    [SerializeField] List<SuperLoop> _loops;
    [SerializeField] List<SuperLoop> _inverted_loops;
    [SerializeField] Bounds _bounds;

    public SuperLoopSector(List<SuperLoop> loops, List<SuperLoop> inverted_loops, Bounds sector_bounds)
    {
        _loops = loops;
        _inverted_loops = inverted_loops;
        _bounds = sector_bounds;
    }

    public List<SuperLoop> loops { get => _loops; }
    public List<SuperLoop> inverted_loops { get => _inverted_loops; }
    public Bounds bounds { get => _bounds; }
}
