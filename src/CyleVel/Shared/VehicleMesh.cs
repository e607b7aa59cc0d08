/*
 * Builds procedural meshes for rounded boxes, lofted superelliptic hulls, curved two-skin arches,
 * tapered tubes and revolved tyre profiles, and attaches a mesh to the scene as a child object.
 * Each builder fills parallel vertex, normal and index lists and hands them to a new Unity Mesh.
 * Triangles go through Tri, Quad or QuadSmooth, which choose the winding from an intended normal
 * direction, so grids can list corners in either order. Loft first resamples its stations with
 * Smooth and CR and lets Unity recompute normals, while the other builders store their own. Add is
 * independent of the builders and takes any mesh and material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyleVel.Shared
{
    internal static class VehicleMesh
    {
        /// <summary>
        /// Creates a child object carrying the mesh and material. Because SetParent is called with
        /// worldPositionStays false before at and euler are set, both values are local to parent.
        /// sharedMesh and sharedMaterial assign the given assets directly, so several parts can
        /// reuse one mesh or material.
        /// </summary>
        internal static Transform Add(Transform parent, string name, Mesh mesh,
                                      Material material, Vector3 at = default, Vector3 euler = default)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = at; go.transform.localEulerAngles = euler;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            return go.transform;
        }

        /// Rounded box with filleted edges and corners.
        internal static Mesh RoundedBox(Vector3 size, float r, int seg = 3)
        {
            Vector3 h = size * 0.5f;
            // Clamps the fillet radius to the smallest half extent so inner (h minus r) never goes
            // negative, and to at least 0.001 so a zero or negative radius still gives a usable
            // offset.
            r = Mathf.Max(0.001f, Mathf.Min(r, Mathf.Min(h.x, Mathf.Min(h.y, h.z))));
            Vector3 inner = h - Vector3.one * r;
            // per-axis fillet profile arrays
            float[][] f = new float[][] { Axis(h.x, inner.x, seg), Axis(h.y, inner.y, seg), Axis(h.z, inner.z, seg) };
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tris = new List<int>();
            for (int axis = 0; axis < 3; axis++)
                for (int faceSign = 0; faceSign < 2; faceSign++)
                {
                    // u and v are the two in-plane axes of the current face, taken cyclically, so
                    // each of the six (axis, sign) faces gets its own grid.
                    int u = (axis + 1) % 3, v = (axis + 2) % 3;
                    int start = verts.Count;
                    int nu = f[u].Length, nv = f[v].Length;
                    for (int iu = 0; iu < nu; iu++) for (int iv = 0; iv < nv; iv++)
                    {
                        Vector3 pt = Vector3.zero;
                        pt[axis] = (faceSign == 0 ? 1f : -1f) * h[axis];
                        pt[u] = f[u][iu]; pt[v] = f[v][iv];
                        // Each grid point lies on the flat face plane, and clamping it into the
                        // inner box finds the nearest inner-box point. Points over the flat middle
                        // clamp to themselves and take the face axis as their normal. Points past
                        // the inner box bend around the edge and are pushed out to distance r.
                        Vector3 cl = new Vector3(Mathf.Clamp(pt.x, -inner.x, inner.x),
                                                 Mathf.Clamp(pt.y, -inner.y, inner.y),
                                                 Mathf.Clamp(pt.z, -inner.z, inner.z));
                        // For example, with h 0.5 and r 0.1, the +X face point (0.5, -0.5, 0)
                        // clamps to (0.4, -0.4, 0), so n is the 45 degree diagonal and the vertex
                        // lands 0.1 from that inner edge.
                        Vector3 dlt = pt - cl;
                        Vector3 n = dlt.sqrMagnitude > 1e-10f ? dlt.normalized : AxisVector(axis, faceSign == 0 ? 1f : -1f);
                        verts.Add(cl + n * r); norms.Add(n);
                    }
                    // quads
                    for (int iu = 0; iu < nu - 1; iu++) for (int iv = 0; iv < nv - 1; iv++)
                    {
                        // Vertices were pushed row by row with iv fastest, so c and d are the
                        // neighbours one step further in u. Faces keep separate vertices along
                        // shared edges, so each face keeps its own normals.
                        int a = start + iu * nv + iv, b = a + 1, c = a + nv, d = c + 1;
                        Tri(tris, verts, norms, a, c, d);
                        Tri(tris, verts, norms, a, d, b);
                    }
                }
            var mesh = new Mesh { name = "dh_roundedbox" };
            mesh.SetVertices(verts); mesh.SetNormals(norms); mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            return mesh;
        }
        /// <summary>
        /// Returns 2*(seg+1) coordinates for one axis: evenly spaced values from -h to -inner, then
        /// from inner to h. The flat middle is a single span and only the fillet bands are
        /// subdivided. For h 0.5, inner 0.4 and seg 3 the list is -0.5, -0.467, -0.433, -0.4, 0.4,
        /// 0.433, 0.467, 0.5.
        /// </summary>
        private static float[] Axis(float h, float inner, int seg)
        {
            var a = new List<float>();
            for (int i = 0; i <= seg; i++) a.Add(-h + (h - inner) * i / seg);
            for (int i = 0; i <= seg; i++) a.Add(inner + (h - inner) * i / seg);
            return a.ToArray();
        }
        private static Vector3 AxisVector(int a, float sign) { Vector3 v = Vector3.zero; v[a] = sign; return v; }
        /// <summary>
        /// Adds a triangle and picks its winding so the cross product of its edges points the same
        /// way as the sum of its three intended normals. A degenerate triangle gives a dot of zero
        /// and keeps the given order.
        /// </summary>
        private static void Tri(List<int> tris, List<Vector3> verts, List<Vector3> norms, int a, int b, int c)
        {
            Vector3 geo = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
            if (Vector3.Dot(geo, norms[a] + norms[b] + norms[c]) >= 0f) { tris.Add(a); tris.Add(b); tris.Add(c); }
            else { tris.Add(a); tris.Add(c); tris.Add(b); }
        }

        // Lofted mesh: stations along Z, each an elliptical cross-section (halfW x half height).
        // Optionally smooths the stations with a Catmull-Rom passes to fix straight-line edges.
        internal struct Station
        {
            /// <summary>
            /// Z places the section along the loft, HalfW is its half width, and Bottom and Top
            /// bound it vertically.
            /// </summary>
            public float Z, HalfW, Bottom, Top;
            public float Square;    // >2 = boxier (superellipse exponent); 2 = ellipse
            public float X;         // lateral centre offset
            public Station(float z, float halfW, float bottom, float top, float square = 3f, float x = 0f)
            { Z = z; HalfW = halfW; Bottom = bottom; Top = top; Square = square; X = x; }
        }
        /// <summary>
        /// Rings are emitted in station order and each is joined to the next by index, so the
        /// surface follows the array order of the stations after smoothing.
        /// </summary>
        internal static Mesh Loft(Station[] st, int ring = 20, int smooth = 3)
        {
            st = Smooth(st, smooth);
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tris = new List<int>();
            for (int i = 0; i < st.Length; i++)
            {
                var s = st[i];
                float yc = (s.Top + s.Bottom) * 0.5f, ry = Mathf.Max(0.001f, (s.Top - s.Bottom) * 0.5f);
                float rx = Mathf.Max(0.001f, s.HalfW);
                // Turns Square into the exponent applied to cos and sin. Square 2 gives 1, a plain
                // ellipse. Square 4 gives 0.5, which lifts cos 45 degrees from 0.707 to 0.84 and
                // pushes the diagonals toward the box corners. Values below 2 act as 2.
                float n = 2f / Mathf.Max(2f, s.Square);
                for (int k = 0; k < ring; k++)
                {
                    // superelliptic ring: stays round mid-side, squares off near top/bottom corners (no creases)
                    float ang = k * Mathf.PI * 2f / ring;
                    float cs = Mathf.Cos(ang), sn = Mathf.Sin(ang);
                    Vector3 p = new Vector3(s.X + rx * Mathf.Sign(cs) * Mathf.Pow(Mathf.Abs(cs), n),
                                            yc + ry * Mathf.Sign(sn) * Mathf.Pow(Mathf.Abs(sn), n), s.Z);
                    verts.Add(p);
                    // These normals only steer Tri's winding; Loft never passes them to the mesh
                    // and recomputes normals from the triangles at the end.
                    norms.Add(new Vector3(p.x - s.X, p.y - yc, 0f).normalized);
                }
            }
            for (int i = 0; i < st.Length - 1; i++)
                for (int k = 0; k < ring; k++)
                {
                    // The modulo wraps the last ring vertex back to the first, so no seam vertex
                    // is duplicated along the sides.
                    int a = i * ring + k, b = i * ring + (k + 1) % ring;
                    int c = (i + 1) * ring + k, d = (i + 1) * ring + (k + 1) % ring;
                    Tri(tris, verts, norms, a, c, d); Tri(tris, verts, norms, a, d, b);
                }
            for (int end = 0; end < 2; end++)
            {
                float z = end == 0 ? -1f : 1f;
                var s = st[end == 0 ? 0 : st.Length - 1];
                // Each cap gets a centre vertex and its own copy of the end ring, so
                // RecalculateNormals does not blend the flat cap into the side surface. Here z is
                // the cap normal sign: -1 at the first station and +1 at the last.
                int ci = verts.Count;
                verts.Add(new Vector3(s.X, (s.Top + s.Bottom) * 0.5f, s.Z)); norms.Add(new Vector3(0f, 0f, z));
                int ring0 = verts.Count;
                for (int k = 0; k < ring; k++) { verts.Add(verts[(end == 0 ? 0 : st.Length - 1) * ring + k]); norms.Add(new Vector3(0f, 0f, z)); }
                for (int k = 0; k < ring; k++) Tri(tris, verts, norms, ci, ring0 + k, ring0 + (k + 1) % ring);
            }
            var mesh = new Mesh { name = "dh_loft" };
            mesh.SetVertices(verts); mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals(); mesh.RecalculateBounds();
            return mesh;
        }
        private static Station[] Smooth(Station[] st, int per)
        {
            // Fewer than three stations, or a per of 0 or 1, returns the input unchanged.
            if (per <= 1 || st.Length < 3) return st;
            var outList = new List<Station>();
            for (int i = 0; i < st.Length - 1; i++)
            {
                // Neighbours are clamped to the first and last station, so the end segments reuse
                // an end point as their outer control instead of extrapolating.
                var p0 = st[Mathf.Max(0, i - 1)]; var p1 = st[i]; var p2 = st[i + 1]; var p3 = st[Mathf.Min(st.Length - 1, i + 2)];
                for (int k = 0; k < per; k++)
                {
                    // t runs 0, 1/per, ..., (per-1)/per, and CR returns p1 exactly at t 0, so each
                    // original station reappears. The last one is appended after the loop, so 4
                    // stations at per 3 become 3*3+1 = 10.
                    float t = k / (float)per;
                    // Catmull-Rom can overshoot between stations, so HalfW is kept at least 0.001
                    // and Square at least 2 after interpolation.
                    outList.Add(new Station(
                        CR(p0.Z, p1.Z, p2.Z, p3.Z, t), Mathf.Max(0.001f, CR(p0.HalfW, p1.HalfW, p2.HalfW, p3.HalfW, t)),
                        CR(p0.Bottom, p1.Bottom, p2.Bottom, p3.Bottom, t), CR(p0.Top, p1.Top, p2.Top, p3.Top, t),
                        Mathf.Max(2.0f, CR(p0.Square, p1.Square, p2.Square, p3.Square, t)),
                        CR(p0.X, p1.X, p2.X, p3.X, t)));
                }
            }
            outList.Add(st[st.Length - 1]);
            return outList.ToArray();
        }
        /// <summary>
        /// Uniform Catmull-Rom between b and c, with a and d as outer controls; t 0 gives b and t 1
        /// gives c.
        /// </summary>
        private static float CR(float a, float b, float c, float d, float t)
        { return 0.5f * ((2f * b) + (-a + c) * t + (2f * a - 5f * b + 4f * c - d) * t * t + (-a + 3f * b - 3f * c + d) * t * t * t); }

        // Curved arch: cross-section of arch cut along its curve (a segment of a circle), thickness each side.
        internal static Mesh Arch(float radius, float width, float a0, float a1,
                                  float thickness = 0.025f, float crown = 0.03f, float outer = 1.0f,
                                  float flange = 0.10f, int seg = 14)
        {
            // returns a ring of curves (inner/outer band) + end flanges
            Vector3 Pt(float ang, float hx, float hy)
            { return new Vector3(hx, Mathf.Sin(ang * Mathf.Deg2Rad) * hy, Mathf.Cos(ang * Mathf.Deg2Rad) * hy); }
            // R gives the band radius at lateral offset ia. The parabolic crown adds crown at the
            // centre and nothing at ia = ±width/2, so radius 1, crown 0.03 and width 0.2 put the
            // centre at 1.03 and the edges at 1.0. Pt places a point at x = hx on a circle of
            // radius hy in the YZ plane, with the angle in degrees measured from +Z toward +Y.
            float R(float ia, float inset) { return radius + inset + crown * (1f - Mathf.Pow(2f * ia / width, 2f)); }
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tris = new List<int>();
            // Number of strips across the width.
            const int cw = 5;
            for (int b = 0; b < 2; b++)
            {
                // Band 0 is raised by thickness and faces outward, while band 1 sits on the base
                // radius and faces inward, giving the two skins of the arch.
                float inset = (b == 0) ? thickness : 0f;
                for (int i = 0; i < seg; i++)
                {
                    float a0s = Mathf.Lerp(a0, a1, i / (float)seg), a1s = Mathf.Lerp(a0, a1, (i + 1) / (float)seg);
                    for (int k = 0; k < cw; k++)
                    {
                        float ti0 = Mathf.Lerp(-width * 0.5f, width * 0.5f, k / (float)cw);
                        float ti1 = Mathf.Lerp(-width * 0.5f, width * 0.5f, (k + 1) / (float)cw);
                        Vector3 p00 = Pt(a0s, ti0, R(ti0, inset)), p01 = Pt(a0s, ti1, R(ti1, inset));
                        Vector3 p10 = Pt(a1s, ti0, R(ti0, inset)), p11 = Pt(a1s, ti1, R(ti1, inset));
                        float dir = (b == 0) ? 1f : -1f;
                        // nMid only decides winding. The stored normals are the radial directions
                        // at the segment's two angles, which ignore the crown slope but match
                        // between neighbouring segments.
                        Vector3 nMid = Pt((a0s + a1s) * 0.5f, 0f, 1f) * dir;
                        QuadSmooth(verts, norms, tris, p00, p10, p11, p01, nMid, Pt(a0s, 0f, 1f) * dir, Pt(a1s, 0f, 1f) * dir);
                    }
                }
            }
            // double-sided side flange
            float d = outer * width * 0.5f;
            for (int i = 0; i < seg; i++)
            {
                float a0s = Mathf.Lerp(a0, a1, i / (float)seg), a1s = Mathf.Lerp(a0, a1, (i + 1) / (float)seg);
                // The flange is one plane at x = d. rOut is the crowned radius there, equal to
                // radius when outer is 1 because the crown term vanishes at the width edge. The
                // flange reaches from flange below that radius to thickness above it.
                float rOut = R(d, 0f);
                Vector3 o1 = Pt(a0s, d, rOut + thickness), o2 = Pt(a1s, d, rOut + thickness);
                Vector3 i1 = Pt(a0s, d, rOut - flange), i2 = Pt(a1s, d, rOut - flange);
                Vector3 nx = new Vector3(outer, 0, 0);
                // The same quad is emitted twice with opposite outward directions, so it shows
                // from both sides; only the sign of nx affects Quad.
                Quad(verts, norms, tris, o1, i1, i2, o2, nx);
                Quad(verts, norms, tris, o1, i1, i2, o2, -nx);
            }
            var mesh = new Mesh { name = "dh_arch" };
            mesh.SetVertices(verts); mesh.SetNormals(norms); mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            return mesh;
        }
        /// <summary>
        /// Corners a and d take n0 and b and c take n1, matching the Arch call where a and d lie at
        /// the segment's starting angle. The flip test uses only the first triangle's cross
        /// product.
        /// </summary>
        private static void QuadSmooth(List<Vector3> verts, List<Vector3> norms, List<int> tris,
                                       Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 outward, Vector3 n0, Vector3 n1)
        {
            bool flip = Vector3.Dot(Vector3.Cross(b - a, c - a), outward) < 0f;
            int i = verts.Count; verts.Add(a); verts.Add(b); verts.Add(c); verts.Add(d);
            norms.Add(n0); norms.Add(n1); norms.Add(n1); norms.Add(n0);
            if (!flip) { tris.Add(i); tris.Add(i + 1); tris.Add(i + 2); tris.Add(i); tris.Add(i + 2); tris.Add(i + 3); }
            else { tris.Add(i); tris.Add(i + 2); tris.Add(i + 1); tris.Add(i); tris.Add(i + 3); tris.Add(i + 2); }
        }
        /// <summary>
        /// Unlike QuadSmooth, all four corners share one flat normal taken from the geometry and
        /// turned to agree with outward, so the face looks faceted.
        /// </summary>
        private static void Quad(List<Vector3> verts, List<Vector3> norms, List<int> tris,
                                 Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 outward)
        {
            Vector3 geo = Vector3.Cross(b - a, c - a);
            bool flip = Vector3.Dot(geo, outward) < 0f;
            Vector3 n = (flip ? -geo : geo).normalized;
            int i = verts.Count;
            verts.Add(a); verts.Add(b); verts.Add(c); verts.Add(d);
            for (int k = 0; k < 4; k++) norms.Add(n);
            if (!flip) { tris.Add(i); tris.Add(i + 1); tris.Add(i + 2); tris.Add(i); tris.Add(i + 2); tris.Add(i + 3); }
            else { tris.Add(i); tris.Add(i + 2); tris.Add(i + 1); tris.Add(i); tris.Add(i + 3); tris.Add(i + 2); }
        }

        // Cylinder/tube along Z.
        internal static Mesh Tube(float length, float r0, float r1, int sides = 10)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tris = new List<int>();
            // slant tilts each side normal along Z to match the taper. With r0 0.1, r1 0.05 and
            // length 0.5 it is 0.1, so the normals lean toward +Z where the tube narrows. The
            // length clamp keeps the division finite.
            float slant = (r0 - r1) / Mathf.Max(0.001f, length);
            for (int e = 0; e < 2; e++) { float r = e == 0 ? r0 : r1;
                for (int s = 0; s < sides; s++) { float a = s * Mathf.PI * 2f / sides; Vector3 d = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0);
                    verts.Add(d * r + new Vector3(0, 0, e == 0 ? 0 : length));
                    norms.Add((d + new Vector3(0, 0, slant)).normalized); } }
            // Side vertices are shared around the circumference between the ring at z 0 and the
            // ring at z length.
            for (int s = 0; s < sides; s++)
            { int a = s, b = (s + 1) % sides, c = sides + s, d = sides + (s + 1) % sides;
              Tri(tris, verts, norms, a, c, d); Tri(tris, verts, norms, a, d, b); }
            // Caps repeat the end rings as new vertices with flat ±Z normals, so the rim edges
            // stay sharp; the z 0 cap faces -Z.
            foreach (float z in new[] { 0f, length })
            { float az = z == 0 ? -1f : 1f; float r = z == 0 ? r0 : r1;
              int ci = verts.Count; verts.Add(new Vector3(0, 0, z)); norms.Add(new Vector3(0, 0, az));
              int start = verts.Count;
              for (int s = 0; s < sides; s++) { float a = s * Mathf.PI * 2f / sides; verts.Add(new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, z)); norms.Add(new Vector3(0, 0, az)); }
              for (int s = 0; s < sides; s++) Tri(tris, verts, norms, ci, start + s, start + (s + 1) % sides); }
            var m = new Mesh { name = "dh_tube" }; m.SetVertices(verts); m.SetNormals(norms); m.SetTriangles(tris, 0); m.RecalculateBounds(); return m;
        }

        // Torus tyre cross-section revolved: sidewalls flat then outward, bulging to a tread crown.
        internal static Mesh Tyre(float R, float w, float rimR, int around = 32)
        {
            // cross-section profile points (x = radial from axle, y = height) with deep rubber sidewalls
            float half = w * 0.5f, sideBulge = Mathf.Min(w * 0.30f, (R - rimR) * 0.6f);
            // Profile points are (axial offset, distance from the axle), running from the left rim
            // lip over the crown to the right lip. For R 0.35, w 0.1 and rimR 0.25, half is 0.05
            // and sideBulge is min(0.03, 0.06) = 0.03. That puts the shoulders at 0.3365 and the
            // upper sidewalls at 0.314.
            var prof = new List<Vector2>();
            prof.Add(new Vector2(-half * 0.82f, rimR));                      // inner lip at rim
            prof.Add(new Vector2(-half * 1.00f, rimR + (R - rimR) * 0.30f));  // sidewall lower outward
            prof.Add(new Vector2(-half * 1.00f, R - sideBulge * 1.2f));        // sidewall upper
            prof.Add(new Vector2(-half * 0.86f, R - sideBulge * 0.45f));       // shoulder in
            prof.Add(new Vector2(-half * 0.60f, R - sideBulge * 0.08f));
            prof.Add(new Vector2(-half * 0.30f, R));                           // crown left
            prof.Add(new Vector2(half * 0.30f, R));                            // crown right
            prof.Add(new Vector2(half * 0.60f, R - sideBulge * 0.08f));
            prof.Add(new Vector2(half * 0.86f, R - sideBulge * 0.45f));        // shoulder right
            prof.Add(new Vector2(half * 1.00f, R - sideBulge * 1.2f));         // sidewall upper
            prof.Add(new Vector2(half * 1.00f, rimR + (R - rimR) * 0.30f));   // sidewall lower
            prof.Add(new Vector2(half * 0.82f, rimR));                         // inner lip right

            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tris = new List<int>();
            int np = prof.Count;
            for (int pi = 0; pi < np; pi++)
            {
                for (int a = 0; a < around; a++)
                {
                    float t = a * Mathf.PI * 2f / around;
                    // Revolves about the X axis: each profile point becomes a circle of radius
                    // prof.y in the YZ plane, shifted by prof.x along X.
                    Vector3 ring = new Vector3(0, Mathf.Cos(t), Mathf.Sin(t));
                    verts.Add(new Vector3(prof[pi].x, 0, 0) + ring * prof[pi].y);
                    Vector2 sectionCentre = new Vector2(0, (R + rimR) * 0.5f);
                    Vector2 n2 = prof[pi] - sectionCentre;
                    // The normal points away from the section centre, midway between rim and
                    // tread, after dividing by the section's half width and half height. This
                    // gives an elliptical approximation rather than the exact profile slope, which
                    // is then revolved with the ring.
                    n2 = new Vector2(n2.x / Mathf.Max(0.01f, half), n2.y / Mathf.Max(0.01f, (R - rimR) * 0.5f)).normalized;
                    norms.Add(new Vector3(n2.x, 0, 0) + ring * n2.y);
                }
            }

            // Strips join each profile point to the next one only, so the profile stays open
            // between the two rim lips.
            for (int pi = 0; pi < np - 1; pi++)
                for (int a = 0; a < around; a++)
                {
                    int i = pi * around + a, j = pi * around + (a + 1) % around;
                    int k = (pi + 1) * around + a, l = (pi + 1) * around + (a + 1) % around;
                    Tri(tris, verts, norms, i, k, l); Tri(tris, verts, norms, i, l, j);
                }

            var m = new Mesh { name = "dh_tyre" };
            m.SetVertices(verts); m.SetNormals(norms); m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }
    }
}
