using System;
using System.Collections.Generic;
using UnityEngine;
using Color = UnityEngine.Color;

/// <summary>
/// Provides triangulation for polygons.
/// </summary>
public class Triangulator {
    /// <summary>
    /// Stores the points of the polygon.
    /// </summary>
    private List<ZVertex> m_points = new List<ZVertex>();

    /// <summary>
    /// Initialises a new instance of the <see cref="Triangulator"/> class.
    /// </summary>
    /// <param name="points">The points of the polygon.</param>
    public Triangulator(ZVertex[] points) {
        // Only vertexXZ of each point is used, as 2D x and y.
        m_points = new List<ZVertex>(points);
    }

    /// <summary>
    /// Triangulates this instance.
    /// </summary>
    /// <returns>List of triangle indices.</returns>
    public int[] Triangulate() {
        List<int> indices = new List<int>();

        int n = m_points.Count;
        // Fewer than three points give an empty index array.
        if (n < 3)
            return indices.ToArray();

        int[] V = new int[n];
        // V is the working vertex order. A non-positive area reverses it, so the ear test below
        // always sees counter-clockwise, positive-area winding.
        if (Area() > 0) {
            for (int v = 0; v < n; v++)
                V[v] = v;
        }
        else {
            for (int v = 0; v < n; v++)
                V[v] = (n - 1) - v;
        }

        int nv = n;
        // Guards against endless looping. If 2*nv tries pass with no ear clipped, as with a
        // self-intersecting polygon, the triangles found so far are returned.
        int count = 2 * nv;
        int m = nv - 1;
        while (nv > 2) {
            if ((count--) <= 0) {
                return indices.ToArray();
            }

            // u, m and w are three consecutive positions that wrap around. With nv=5 and m=4 this
            // gives u=4, m=0, w=1.
            int u = m; if (nv <= u) u = 0;
            m = u + 1; if (nv <= m) m = 0;
            int w = m + 1; if (nv <= w) w = 0;

            if (Snip(u, m, w, nv, V)) {
                int a = V[u];
                int b = V[m];
                int c = V[w];

                indices.Add(a);
                indices.Add(b);
                indices.Add(c);

                // Removes the ear tip m by shifting the later entries down, then resets the retry
                // budget.
                int s = m;
                for (int t = m + 1; t < nv; t++) {
                    V[s] = V[t];
                    s++;
                }

                nv--;
                count = 2 * nv;
            }
        }

        // Reverse the indices list so that consequential triangles has the back
        // faces facing backwards and vice-verca!
        indices.Reverse();

        return indices.ToArray();
    }

    /// <summary>
    /// Returns the area of the polygon.
    /// </summary>
    /// <returns>Area calculated for this polygon.</returns>
    private float Area() {
        int n = m_points.Count;
        float A = 0.0f;
        // Shoelace formula. The square (0,0),(1,0),(1,1),(0,1) sums to 2, giving area +1.
        for (int p = n - 1, q = 0; q < n; p = q++)
            A += (m_points[p].vertexXZ.x * m_points[q].vertexXZ.y) - (m_points[q].vertexXZ.x * m_points[p].vertexXZ.y);
        return A * 0.5f;
    }

    /// <summary>
    /// Organises the order of the indices within an array based on the clockwise
    /// and anti-clockwise position of the polygon.
    /// </summary>
    /// <param name="u">U.</param>
    /// <param name="v">V.</param>
    /// <param name="w">W.</param>
    /// <param name="n">N.</param>
    /// <param name="V">V.</param>
    /// <returns>Whether the co-ordinates are ordered in a clockwise or anti-clockwise position.</returns>
    private bool Snip(int u, int v, int w, int n, int[] V) {
        int p;

        var xU = m_points[V[u]].vertexXZ;
        var xV = m_points[V[v]].vertexXZ;
        var xW = m_points[V[w]].vertexXZ;


        // A cross product at or below Epsilon means a reflex or collinear corner, which cannot be
        // an ear.
        if (Mathf.Epsilon > (((xV.x - xU.x) * (xW.y - xU.y)) - ((xV.y - xU.y) * (xW.x - xU.x))))
            return false;

        // Any other remaining vertex inside the candidate, or on its edge, rejects it. Each test
        // costs O(nv).
        for (p = 0; p < n; p++) {
            if ((p != u) && (p != v) && (p != w)) {
                var xP = m_points[V[p]].vertexXZ;
                if (InsideTriangle(xU, xV, xW, xP))
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Calculates whether the point resides within the triangle.
    /// </summary>
    /// <param name="a">The top vertex.</param>
    /// <param name="b">The left vertex.</param>
    /// <param name="c">The right vertex.</param>
    /// <param name="p">The position under examination.</param>
    /// <returns>True if the specified position exists within the triangle confined by the given vertices.</returns>
    private bool InsideTriangle(Vector2 a, Vector2 b, Vector2 c, Vector2 p) {
        float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
        float aBp, cAp, bCp;

        ax = c.x - b.x; ay = c.y - b.y;
        bx = a.x - c.x; by = a.y - c.y;
        cx = b.x - a.x; cy = b.y - a.y;
        apx = p.x - a.x; apy = p.y - a.y;
        bpx = p.x - b.x; bpy = p.y - b.y;
        cpx = p.x - c.x; cpy = p.y - c.y;

        aBp = ax * bpy - ay * bpx;
        cAp = cx * apy - cy * apx;
        bCp = bx * cpy - by * cpx;

        // The >= comparisons count points on an edge as inside.
        return ((aBp >= 0.0f) && (bCp >= 0.0f) && (cAp >= 0.0f));
    }
}
