using System.Collections.Generic;
using UnityEngine;

namespace Bihar
{
    /// <summary>
    /// Local A* around obstacles. A coarse grid over the bounding box of the
    /// two points (plus a margin) is tested cell by cell with CheckCapsule,
    /// lazily and cached for the duration of one search. Returns null when
    /// no route exists on the grid.
    /// </summary>
    public static class LocalPath
    {
        const float Cell = 0.25f, Margin = 8f;
        const float StepIgnore = 0.35f;
        const int MaxSide = 160;   // grid sides are clamped to this many cells

        // everything but the Ignore Raycast layer
        static readonly int Mask = ~(1 << 2);

        struct Grid
        {
            public sbyte[,] state;   // 0 untested, 1 clear, 2 blocked
            public Vector3 min;
            public float y, radius, height;
            public int nx, nz;
        }

        /// <summary>Waypoints from→to, or null if no route exists on the grid.
        /// reachedGoal false → the goal cell is blocked and the path ends at the
        /// nearest free cell around it.</summary>
        public static List<Vector3> Find(Vector3 from, Vector3 to, float radius, float height, out bool reachedGoal)
        {
            reachedGoal = false;
            var min = Vector3.Min(from, to) - new Vector3(Margin, 0, Margin);
            var max = Vector3.Max(from, to) + new Vector3(Margin, 0, Margin);
            // Clamping bounds memory, but the grid then spans only MaxSide cells from min. Points
            // 40 m apart give 56 / 0.25 + 1 = 225 cells, cut to 160 (39.75 m), and CellOf pins the
            // farther endpoint to the last cell.
            int nx = Mathf.Min(MaxSide, Mathf.CeilToInt((max.x - min.x) / Cell) + 1),
                nz = Mathf.Min(MaxSide, Mathf.CeilToInt((max.z - min.z) / Cell) + 1);
            float y = Mathf.Max(from.y, to.y);   // cells sit at the higher foot

            var state = new sbyte[nx, nz];   // 0 untested, 1 clear, 2 blocked
            var grid = new Grid { state = state, min = min, y = y, radius = radius, height = height, nx = nx, nz = nz };
            var start = CellOf(from, ref grid);
            var goal = CellOf(to, ref grid);
            // The start cell is marked clear without a capsule test, so the search can still leave
            // a start that overlaps geometry.
            state[start.i, start.j] = 1;

            reachedGoal = !Blocked(goal.i, goal.j, ref grid);
            if (!reachedGoal)
            {
                // the goal cell is blocked: pick the nearest free cell within five
                // cells of it, slightly favouring cells closer to the start
                float best = float.MaxValue;
                (int i, int j) pick = goal;
                bool found = false;
                for (int i = Mathf.Max(0, goal.i - 5); i <= Mathf.Min(nx - 1, goal.i + 5); i++)
                for (int j = Mathf.Max(0, goal.j - 5); j <= Mathf.Min(nz - 1, goal.j + 5); j++)
                {
                    if (Blocked(i, j, ref grid)) continue;
                    // Distances are squared metres: a cell 1 m from the target and 4 m from the
                    // start scores 1 + 16 × 0.05 = 1.8.
                    float d = (To((i, j), ref grid) - to).sqrMagnitude + (To((i, j), ref grid) - from).sqrMagnitude * 0.05f;
                    if (d < best) { best = d; pick = (i, j); found = true; }
                }
                if (!found) return null;   // a fully enclosed target gets no free-cell approximation
                goal = pick;
            }

            // A*: 8-connected grid, open set scanned linearly for the best cell.
            var g = new float[nx, nz];
            var came = new (int i, int j)[nx, nz];
            var closed = new bool[nx, nz];
            for (int i = 0; i < nx; i++) for (int j = 0; j < nz; j++) g[i, j] = float.MaxValue;
            var open = new List<(int i, int j)> { start };
            g[start.i, start.j] = 0;
            bool done = false;
            while (open.Count > 0)
            {
                int bi = 0;
                float bf = float.MaxValue;
                for (int k = 0; k < open.Count; k++)
                {
                    var c = open[k];
                    // H and the step costs are both in cell units, so g and H add up on the same
                    // scale.
                    float f = g[c.i, c.j] + H(c, goal);
                    if (f < bf) { bf = f; bi = k; }
                }
                var cur = open[bi];
                open.RemoveAt(bi);
                // The goal is tested when taken from the open set, not when added, so its g is
                // final by then.
                if (cur == goal) { done = true; break; }
                closed[cur.i, cur.j] = true;
                for (int di = -1; di <= 1; di++)
                for (int dj = -1; dj <= 1; dj++)
                {
                    if (di == 0 && dj == 0) continue;
                    int ni = cur.i + di, nj = cur.j + dj;
                    if (ni < 0 || nj < 0 || ni >= nx || nj >= nz || closed[ni, nj] || Blocked(ni, nj, ref grid)) continue;
                    // no corner-cutting: a diagonal needs both orthogonals free
                    if (di != 0 && dj != 0 && (Blocked(cur.i + di, cur.j, ref grid) || Blocked(cur.i, cur.j + dj, ref grid))) continue;
                    float ng = g[cur.i, cur.j] + (di != 0 && dj != 0 ? 1.414f : 1f);
                    // g starts at MaxValue, so the first route found to a cell always passes this
                    // test.
                    if (ng >= g[ni, nj]) continue;
                    g[ni, nj] = ng;
                    came[ni, nj] = cur;
                    // Each cell sits in the open list at most once. A cell already there just gets
                    // its lower g.
                    if (!open.Contains((ni, nj))) open.Add((ni, nj));
                }
            }
            if (!done) return null;   // open set exhausted: start and goal aren't connected on the grid

            var cells = new List<(int i, int j)>();
            var cell = goal;
            // The start is never added, so a goal equal to the start yields no cells and an empty
            // path rather than null.
            while (cell != start) { cells.Add(cell); cell = came[cell.i, cell.j]; }
            cells.Reverse();

            // drop cells the capsule can skip: a cell is only kept when the last
            // kept point can't sweep straight to the cell after it
            var path = new List<Vector3>();
            var prev = from;
            for (int n = 0; n < cells.Count; n++)
            {
                // The final cell is always kept. Earlier ones are dropped while the sweep from
                // prev to the following cell is clear.
                if (n < cells.Count - 1 && Walkable(prev, To(cells[n + 1], ref grid), radius, height)) continue;
                var p = To(cells[n], ref grid);
                path.Add(p);
                prev = p;
            }
            // This snaps the last waypoint to the exact target, held at grid height y. A
            // substituted goal keeps its cell position.
            if (reachedGoal && path.Count > 0) path[path.Count - 1] = new Vector3(to.x, y, to.z);
            return path;
        }
        /// <summary>True when nothing on the line-of-sight layers lies between the points.</summary>
        public static bool LineClear(Vector3 a, Vector3 b)
            => !Physics.Linecast(a, b, ~((1 << 2) | (1 << PropSet.BlockerLayer)), QueryTriggerInteraction.Ignore);

        /// <summary>
        /// The lower sphere sits StepIgnore above the feet so the floor and low steps don't count,
        /// and the radius is padded by 8%.
        /// </summary>
        static bool Clear(Vector3 feet, float r, float h)
            => !Physics.CheckCapsule(feet + Vector3.up * (r + StepIgnore), feet + Vector3.up * (h - r), r * 1.08f,
                                     Mask, QueryTriggerInteraction.Ignore);
        /// <summary>Sweep version of Clear: whether the capsule can move straight
        /// (horizontally) from a to b without hitting anything.</summary>
        static bool Walkable(Vector3 a, Vector3 b, float r, float h)
        {
            // Only horizontal motion is swept. A height difference between a and b is ignored.
            var d = b - a; d.y = 0;
            float len = d.magnitude;
            if (len < 0.001f) return true;
            return !Physics.CapsuleCast(a + Vector3.up * (r + StepIgnore), a + Vector3.up * (h - r), r * 1.08f,
                                        d / len, len, Mask, QueryTriggerInteraction.Ignore);
        }

        static bool Blocked(int i, int j, ref Grid grid)
        {
            // Each cell runs CheckCapsule at most once per Find, and the result is stored in the
            // state array shared through grid.
            if (grid.state[i, j] == 0)
                grid.state[i, j] = Clear(new Vector3(grid.min.x + i * Cell, grid.y, grid.min.z + j * Cell), grid.radius, grid.height) ? (sbyte)1 : (sbyte)2;
            return grid.state[i, j] == 2;
        }
        /// <summary>
        /// Rounds to the nearest cell point and clamps, so a point outside the grid maps to an edge
        /// cell.
        /// </summary>
        static (int i, int j) CellOf(Vector3 p, ref Grid grid)
            => (Mathf.Clamp(Mathf.RoundToInt((p.x - grid.min.x) / Cell), 0, grid.nx - 1), Mathf.Clamp(Mathf.RoundToInt((p.z - grid.min.z) / Cell), 0, grid.nz - 1));
        static Vector3 To((int i, int j) c, ref Grid grid) => new Vector3(grid.min.x + c.i * Cell, grid.y, grid.min.z + c.j * Cell);
        static float H((int i, int j) c, (int i, int j) g) => Vector2.Distance(new Vector2(c.i, c.j), new Vector2(g.i, g.j));
    }
}
