/*
 * Stores generated loops in a ScriptableObject, bucketed into a grid of equal sectors laid out
 * around the origin, so a position query reads nine sectors instead of every loop. SetContent
 * builds the grid and moves each loop into the sector holding its bounds center.
 * GetSuperLoopsAtPos then gathers the loops of the sector under a point and of its eight
 * neighbours, and DrawBounds outlines the sectors as gizmos.
 */
using UnityEngine;
using System.Collections.Generic;

public class SuperLoopData : ScriptableObject
{
    [SerializeField]
    private SuperLoopSector[] _loop_sectors;
    [SerializeField]
    private Vector2 _grid_size;
    [SerializeField]
    private Vector2 _world_center;
    [SerializeField]
    private Bounds _bounds;

    public SuperLoopSector[] sectors { get { return _loop_sectors; } }

    public Vector2 world_center { get { return _world_center; } }

    /// <summary>
    /// Uses the first sector's size as the cell size and scans a 3x3 block: pos is shifted one cell
    /// left and one up, then rows step down and columns right. Cells outside _bounds are skipped,
    /// and each cell's offset from the grid's min corner gives a row-major index. With a 4x2 grid
    /// of 300x200 cells from (-600,-200), pos (0,0) starts at (-300,200); the middle step lands at
    /// (0,0), offset (600,200), row 1, column 2, index 6.
    /// </summary>
    public List<SuperLoop> GetSuperLoopsAtPos(Vector3 pos)
    {
        List<SuperLoop> superLoops = new List<SuperLoop>();
        SuperLoopSector s = _loop_sectors[0];

        pos.x -= s.bounds.size.x;
        pos.y += s.bounds.size.y;
        pos.z = 0;

        for (int i = 0; i < 9; i++)
        {
            int row = (int)(i / 3f);
            int col = (int)(i % 3f);

            Vector3 newPos = pos + new Vector3(col * s.bounds.size.x, -row * s.bounds.size.y);
            if (!_bounds.Contains(newPos))
                continue;

            newPos -= s.bounds.center - s.bounds.size / 2;
            int index = (int)(newPos.y / s.bounds.size.y) * (int)_grid_size.x + (int)(newPos.x / s.bounds.size.x);
            // A point exactly on the grid's max edge passes Contains but gives a column or an index
            // past the last, so it is skipped.
            if (index < 0 || index >= _grid_size.x * _grid_size.y || (int)(newPos.x / s.bounds.size.x) >= _grid_size.x)
                continue;

            superLoops.AddRange(_loop_sectors[index].loops);
        }

        return superLoops;
    }

    /// <summary>
    /// Lays a grid over a box of size extents * 2 centered on the origin, with round(size / 400) +
    /// 1 cells per axis, stored row by row. For extents (600,200) the size is (1200,400), the grid
    /// is 4x2 and each sector is 300x200.
    /// </summary>
    public void SetContent(List<SuperLoop> loops, List<SuperLoop> inverted_loops, Vector2 extents, Vector2 world_center)
    {
        _world_center = world_center;
        _bounds = new Bounds(Vector3.zero, extents * 2);
        _grid_size = (Vector2)(_bounds.size / 400).Round() + Vector2.one;

        _loop_sectors = new SuperLoopSector[(int)(_grid_size.x * _grid_size.y)];

        Vector2 startPos = _bounds.center - _bounds.extents;
        Vector2 sectorSize = new Vector2(_bounds.size.x / _grid_size.x, _bounds.size.y / _grid_size.y);

        for (int y = 0; y < _grid_size.y; y++)
        {
            for (int x = 0; x < _grid_size.x; x++)
            {
                List<SuperLoop> localSuperLoops = new List<SuperLoop>();
                List<SuperLoop> localInvertedLoops = new List<SuperLoop>();

                Bounds bounds = new Bounds(startPos + new Vector2(x * sectorSize.x, y * sectorSize.y) + sectorSize / 2, sectorSize);
                // Each loop goes to the first sector, in y-then-x order, whose closed bounds hold
                // its bounds center, and is removed from the input list; walking backwards keeps
                // RemoveAt from skipping entries. Loops centered outside the grid stay in the
                // input lists.
                for (int i = loops.Count - 1; i >= 0; i--)
                {
                    if (!bounds.Contains(loops[i].bounds.center))
                        continue;

                    localSuperLoops.Add(loops[i]);
                    loops.RemoveAt(i);
                }

                for (int i = inverted_loops.Count - 1; i >= 0; i--)
                {
                    if (!bounds.Contains(inverted_loops[i].bounds.center))
                        continue;

                    localInvertedLoops.Add(inverted_loops[i]);
                    inverted_loops.RemoveAt(i);
                }

                _loop_sectors[(int)(y * _grid_size.x + x)] = new SuperLoopSector(localSuperLoops, localInvertedLoops, bounds);
            }
        }
    }

    public void DrawBounds()
    {
        for (int i = 0; i < _loop_sectors.Length; i++)
        {
            Gizmos.color = i == 0 ? Color.green : Color.red;
            Gizmos.DrawWireCube(_loop_sectors[i].bounds.center.SwapYZ(), _loop_sectors[i].bounds.size.SwapYZ());
        }
    }
}
