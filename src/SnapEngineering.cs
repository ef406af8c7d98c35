/*
 * Adds snap points to custom marble and light prefabs and writes a text report comparing those
 * prefabs with their native sources. SnapDiagnostics.Run walks the Targets table and looks up each
 * native and custom prefab through Jotunn's PrefabManager. InspectSafe then appends root
 * transform, tagged snap points, meshes, colliders and renderers, all in root space, to one
 * StringBuilder, followed by matching vanilla Hammer pieces, and the whole text is written to a
 * file. SnapPointEngineering.Apply and AddPostFoundation check the prefab's identity and then call
 * Add, which creates inactive children tagged "snappoint" and skips any position already taken by
 * a tagged snap.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Logging;
using Jotunn.Managers;
using UnityEngine;

namespace MissingMarble
{
    /// <summary>
    /// Builds a read-only report; nothing here changes the prefabs it inspects.
    /// </summary>
    internal static class SnapDiagnostics
    {
        /// <summary>
        /// Pairs each native prefab name with its custom counterpart; Run inspects both of every
        /// pair and reports how many of the 27 custom names resolved.
        /// </summary>
        internal static readonly (string NativeName, string CustomName)[] Targets = new[]
        {
            ("blackmarble_2x2x1", "MM_BlackMarble_2x2x1"),
            ("blackmarble_2x2_enforced", "MM_BlackMarble_2x2_enforced"),
            ("blackmarble_base_2", "MM_BlackMarble_base_2"),
            ("blackmarble_column_3", "MM_BlackMarble_column_3"),
            ("blackmarble_floor_large", "MM_BlackMarble_floor_large"),
            ("blackmarble_out_2", "MM_BlackMarble_out_2"),
            ("blackmarble_slope_1x2", "MM_BlackMarble_slope_1x2"),
            ("blackmarble_slope_inverted_1x2", "MM_BlackMarble_slope_inverted_1x2"),
            ("blackmarble_stair_corner", "MM_BlackMarble_stair_corner"),
            ("blackmarble_stair_corner_left", "MM_BlackMarble_stair_corner_left"),
            ("blackmarble_tile_floor_1x1", "MM_BlackMarble_tile_floor_1x1"),
            ("blackmarble_tile_floor_2x2", "MM_BlackMarble_tile_floor_2x2"),
            ("blackmarble_tile_wall_1x1", "MM_BlackMarble_tile_wall_1x1"),
            ("blackmarble_tile_wall_2x2", "MM_BlackMarble_tile_wall_2x2"),
            ("blackmarble_tile_wall_2x4", "MM_BlackMarble_tile_wall_2x4"),
            ("blackmarble_creep_4x1x1", "MM_BlackMarble_creep_4x1x1"),
            ("blackmarble_creep_4x2x1", "MM_BlackMarble_creep_4x2x1"),
            ("blackmarble_creep_slope_inverted_1x1x2", "MM_BlackMarble_creep_slope_inverted_1x1x2"),
            ("blackmarble_creep_slope_inverted_2x2x1", "MM_BlackMarble_creep_slope_inverted_2x2x1"),
            ("blackmarble_creep_stair", "MM_BlackMarble_creep_stair"),
            ("blackmarble_head01", "MM_BlackMarble_head01"),
            ("blackmarble_head02", "MM_BlackMarble_head02"),
            ("blackmarble_head_big01", "MM_BlackMarble_head_big01"),
            ("blackmarble_head_big02", "MM_BlackMarble_head_big02"),
            ("blackmarble_post01", "MM_BlackMarble_post01"),
            ("dverger_demister", "MM_Dvergr_WispLight"),
            ("dverger_demister_large", "MM_Dvergr_WispLight_Large")
        };

        /// <summary>
        /// Five decimals in invariant culture keep the decimal point a '.' on any locale, e.g. 1.5f
        /// gives "1.50000".
        /// </summary>
        private static string F(float n)
        {
            return n.ToString("F5", System.Globalization.CultureInfo.InvariantCulture);
        }
        private static string V(Vector3 v)
        {
            return "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";
        }
        private static string Q(Quaternion q)
        {
            return "(" + F(q.x) + ", " + F(q.y) + ", " + F(q.z) + ", " + F(q.w) + ")";
        }
        /// <summary>
        /// Recurses up through parents until it reaches root, so t must be root or one of its
        /// descendants; callers pass only components found under root. Example: root "A", child
        /// "B", grandchild "C" gives "A/B/C".
        /// </summary>
        private static string PathOf(Transform t, Transform root)
        {
            return t == root ? root.name : PathOf(t.parent, root) + "/" + t.name;
        }
        /// <summary>
        /// Maps all eight corners of the box into root space and keeps their per-axis min and max,
        /// so a rotated box yields a root-space box that can be larger than the geometry. When from
        /// is null the corners are taken as world points already.
        /// </summary>
        private static string BoundsInRoot(Bounds b, Transform from, Transform root)
        {
            // Starting at +infinity and -infinity lets the first corner set both min and max.
            Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            Vector3 max = -min;
            // Each of x, y and z takes only -1 and 1, giving the eight corner sign combinations.
            for (int x = -1; x <= 1; x += 2)
            {
                for (int y = -1; y <= 1; y += 2)
                {
                    for (int z = -1; z <= 1; z += 2)
                    {
                        Vector3 wp = b.center + Vector3.Scale(b.extents, new Vector3(x, y, z));
                        if (from) wp = from.TransformPoint(wp);
                        Vector3 p = root.InverseTransformPoint(wp);
                        min = Vector3.Min(min, p);
                        max = Vector3.Max(max, p);
                    }
                }
            }
            return "min=" + V(min) + " max=" + V(max);
        }
        internal static void Run(string path)
        {
            StringBuilder s = new StringBuilder("Missing Marble snap diagnostics - 0.6.0\nRead-only prefab inspection after submission; not live placement validation.\nCoordinates in prefab root space; world AABB projections may overestimate geometry.\nInactive objects included; collider bounds may be empty when inactive.\nDuplicate tolerance: 0.001 m. Zero snaps are observations, not automatic defects.\n");
            int custom = 0;
            foreach (var t in Targets)
            {
                s.AppendLine("\n=== TARGET " + t.CustomName + " ===");
                InspectName(s, t.NativeName, "native source");
                // Only custom lookups are counted; finding a native prefab does not raise the
                // total.
                if (InspectName(s, t.CustomName, "submitted custom prefab")) custom++;
            }
            s.AppendLine("\nCustom prefab lookups found: " + custom + "/" + Targets.Length);
            s.AppendLine("\n=== VANILLA HAMMER REFERENCES ===");
            GameObject hammer = PrefabManager.Instance.GetPrefab("Hammer");
            // pieces is null when the Hammer prefab is missing or any link in the chain is null,
            // which leads to the "unavailable" line.
            var pieces = hammer ? hammer.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces : null;
            if (pieces && pieces.m_pieces != null)
            {
                // Keeps pieces whose names do not start with "MM_" (case-sensitive) and either
                // contain "blackmarble" or start with "stone_" or "piece_stone"
                // (case-insensitive). Grouping by name lists each duplicate name once, then sorts
                // by name.
                var matches = pieces.m_pieces.Where(p => p && !p.name.StartsWith("MM_", StringComparison.Ordinal) && (p.name.IndexOf("blackmarble", StringComparison.OrdinalIgnoreCase) >= 0 || p.name.StartsWith("stone_", StringComparison.OrdinalIgnoreCase) || p.name.StartsWith("piece_stone", StringComparison.OrdinalIgnoreCase))).GroupBy(p => p.name).Select(g => g.First()).OrderBy(p => p.name);
                foreach (var p in matches) InspectSafe(s, p, "vanilla hammer reference");
            }
            else s.AppendLine("Hammer table unavailable.");
            // Overwrites any existing file and writes UTF-8 with a byte-order mark.
            File.WriteAllText(path, s.ToString(), new UTF8Encoding(true));
        }
        /// <summary>
        /// Returns true whenever the prefab is found, even if InspectSafe later records an
        /// inspection error, because those errors are caught inside it.
        /// </summary>
        private static bool InspectName(StringBuilder s, string name, string role)
        {
            try
            {
                var p = PrefabManager.Instance.GetPrefab(name);
                if (!p) { s.AppendLine(role + ": " + name + " unavailable at this lifecycle stage"); return false; }
                InspectSafe(s, p, role);
                return true;
            }
            catch (Exception e) { s.AppendLine(role + ": " + name + " lookup error: " + e); return false; }
        }
        /// <summary>
        /// Catching here lets one failing prefab add an error line while the rest of the report
        /// continues; lines already appended for that prefab stay in the output.
        /// </summary>
        private static void InspectSafe(StringBuilder s, GameObject p, string role)
        {
            try
            {
                Transform root = p.transform;
                s.AppendLine("\n-- " + role + ": " + p.name + " --");
                s.AppendLine("Root world=" + V(root.position) + " rotation=" + Q(root.rotation) + " scale=" + V(root.lossyScale));
                // Includes inactive objects, which matters because Add creates its snaps inactive;
                // the root itself is counted if it carries the tag.
                var snaps = p.GetComponentsInChildren<Transform>(true).Where(t => t.CompareTag("snappoint")).ToArray();
                s.AppendLine("Tagged snap count=" + snaps.Length);
                // Root-space positions are computed once and reused both for printing and for the
                // coincidence check below.
                var local = snaps.Select(t => root.InverseTransformPoint(t.position)).ToArray();
                for (int i = 0; i < snaps.Length; i++)
                {
                    Transform t = snaps[i];
                    // rootRot is each snap's rotation relative to the root, found by undoing the
                    // root's world rotation.
                    s.AppendLine(string.Format("  SNAP {0}: {1} rootPos={2} rootRot={3} localPos={4} activeSelf={5} activeInHierarchy={6} directChild={7}", i, PathOf(t, root), V(local[i]), Q(Quaternion.Inverse(root.rotation) * t.rotation), V(t.localPosition), t.gameObject.activeSelf, t.gameObject.activeInHierarchy, t.parent == root));
                    // Compares each snap with every earlier one; squared distance at most 0.000001
                    // means within 0.001 m. Snaps at (1,0,0) and (1,0.0005,0) give 2.5e-7, so the
                    // pair is reported once, on the later snap.
                    for (int j = 0; j < i; j++) if ((local[i] - local[j]).sqrMagnitude <= 0.000001f) s.AppendLine("    Coincident position with SNAP " + j);
                }
                // Mesh bounds are in the mesh's local space, so the MeshFilter's transform maps
                // them into root space; filters without a shared mesh are skipped.
                foreach (var mf in p.GetComponentsInChildren<MeshFilter>(true)) if (mf.sharedMesh) s.AppendLine("  MESH " + PathOf(mf.transform, root) + " " + mf.sharedMesh.name + " " + BoundsInRoot(mf.sharedMesh.bounds, mf.transform, root));
                foreach (var c in p.GetComponentsInChildren<Collider>(true))
                {
                    string extra;
                    // Box colliders use their own local center and size, and mesh colliders use
                    // their shared mesh bounds. Every other collider falls back to its world AABB,
                    // passed with a null transform so the corners count as world points.
                    if (c is BoxCollider b) extra = BoundsInRoot(new Bounds(b.center, b.size), b.transform, root);
                    else if (c is MeshCollider mc && mc.sharedMesh) extra = BoundsInRoot(mc.sharedMesh.bounds, mc.transform, root);
                    else extra = "world AABB projection: " + BoundsInRoot(c.bounds, null, root);
                    s.AppendLine("  COLLIDER " + PathOf(c.transform, root) + " " + c.GetType().Name + " enabled=" + c.enabled + " trigger=" + c.isTrigger + " active=" + c.gameObject.activeInHierarchy + " " + extra);
                }
                // Renderer bounds are world-space, so they also go in with a null transform.
                foreach (var r in p.GetComponentsInChildren<Renderer>(true)) s.AppendLine("  RENDERER " + PathOf(r.transform, root) + " enabled=" + r.enabled + " active=" + r.gameObject.activeInHierarchy + " world AABB projection: " + BoundsInRoot(r.bounds, null, root));
            }
            catch (Exception e) { s.AppendLine("Inspection error for " + p.name + ": " + e); }
        }
    }

    /// <summary>
    /// Adds fixed sets of snap points to specific custom prefabs, chosen by id.
    /// </summary>
    internal static class SnapPointEngineering
    {
        /// <summary>
        /// Each handled branch throws InvalidOperationException if the prefab is null or its name
        /// differs from id. Any id outside the handled sets returns with no change and no log line.
        /// </summary>
        internal static void Apply(GameObject prefab, string id, ManualLogSource logger)
        {
            if (id == "MM_BlackMarble_head_big01" || id == "MM_BlackMarble_head_big02")
            {
                if (!prefab || prefab.name != id) throw new InvalidOperationException("Unexpected large head prefab identity.");
                int count = 0;
                // Large heads get a 2x2x2 grid of corners at ±1. The index i restarts for each
                // layer, so labels run top 1–4 for y=1, then bottom 1–4 for y=-1.
                foreach (int y in new[] { 1, -1 })
                {
                    int i = 0; string label = y > 0 ? "$hud_snappoint_top " : "$hud_snappoint_bottom ";
                    // Within a layer the order is (1,z=1), (1,z=-1), (-1,z=1), (-1,z=-1), so y=1
                    // yields top 1 at (1,1,1) and top 4 at (-1,1,-1).
                    foreach (int x in new[] { 1, -1 }) foreach (int z in new[] { 1, -1 }) count += Add(prefab, new Vector3(x, y, z), label + (++i));
                }
                logger.LogInfo("Missing Marble: snap engineering " + id + ": added " + count + " points.");
                return;
            }
            if (id.StartsWith("MM_BlackMarble_creep_", StringComparison.Ordinal))
            {
                if (!prefab || prefab.name != id) throw new InvalidOperationException("Unexpected creeping prefab identity.");
                int count = ApplyCreeping(prefab, id);
                logger.LogInfo("Missing Marble: snap engineering " + id + ": added " + count + " points.");
                return;
            }
            // Past this point only base_2, column_3 and the two stair corner ids go on.
            if (id != "MM_BlackMarble_base_2" && id != "MM_BlackMarble_column_3" && id != "MM_BlackMarble_stair_corner" && id != "MM_BlackMarble_stair_corner_left") return;
            if (!prefab || prefab.name != id) throw new InvalidOperationException("Unexpected custom prefab identity.");
            int added = 0;
            if (id == "MM_BlackMarble_base_2")
            {
                // base_2 gets two top points at x=0 and x=-1 and two bottom points at x=1 and
                // x=-1, all at z=0.
                added += Add(prefab, new Vector3(0, 1, 0), "$hud_snappoint_top $hud_snappoint_edge");
                added += Add(prefab, new Vector3(-1, 1, 0), "$hud_snappoint_top $hud_snappoint_inner");
                added += Add(prefab, new Vector3(1, -1, 0), "$hud_snappoint_bottom $hud_snappoint_edge");
                added += Add(prefab, new Vector3(-1, -1, 0), "$hud_snappoint_bottom $hud_snappoint_inner");
            }
            else if (id == "MM_BlackMarble_column_3")
            {
                // column_3 gets a 3x3 grid at y=-4 and at y=4, up to 18 points with bottoms added
                // first. The suffix shifts x and z to 0..2, e.g. x=-1, z=1 at y=4 gives
                // "$hud_snappoint_top 0-2".
                foreach (int y in new[] { -4, 4 })
                    for (int x = -1; x <= 1; x++)
                        for (int z = -1; z <= 1; z++)
                        {
                            string label = y > 0 ? "$hud_snappoint_top" : "$hud_snappoint_bottom";
                            added += Add(prefab, new Vector3(x, y, z), label + string.Format(" {0}-{1}", x + 1, z + 1));
                        }
            }
            else
            {
                // Both stair corner ids share these same five points.
                added += Add(prefab, new Vector3(0, 1, -1), "$hud_snappoint_top 3");
                added += Add(prefab, new Vector3(0, 0, -1), "$hud_snappoint_bottom 5");
                added += Add(prefab, new Vector3(0, 0, 1), "$hud_snappoint_bottom 6");
                added += Add(prefab, new Vector3(-1, 0, 0), "$hud_snappoint_bottom 7");
                added += Add(prefab, new Vector3(1, 0, 0), "$hud_snappoint_bottom 8");
            }
            logger.LogInfo("Missing Marble: snap engineering " + id + ": added " + added + " points.");
        }
        /// <summary>
        /// Returns 0 for a creep id matching none of the branches, and Apply still logs "added 0
        /// points".
        /// </summary>
        private static int ApplyCreeping(GameObject prefab, string id)
        {
            int added = 0;
            if (id == "MM_BlackMarble_creep_4x1x1" || id == "MM_BlackMarble_creep_4x2x1")
            {
                // Half-width along x is 0.5 for 4x1x1 and 1 for 4x2x1, while z is always ±0.5.
                // Three layers (y=2 top, y=-2 bottom, y=0 edge) of four corners each give up to 12
                // points.
                float half = id.EndsWith("4x1x1", StringComparison.Ordinal) ? 0.5f : 1f;
                foreach (int y in new[] { 2, -2, 0 })
                {
                    int index = 0; string label = y > 0 ? "$hud_snappoint_top " : y < 0 ? "$hud_snappoint_bottom " : "$hud_snappoint_edge ";
                    foreach (float x in new[] { -half, half })
                        foreach (float z in new[] { -0.5f, 0.5f })
                            added += Add(prefab, new Vector3(x, y, z), label + (++index));
                }
            }
            else if (id == "MM_BlackMarble_creep_slope_inverted_1x1x2" || id == "MM_BlackMarble_creep_slope_inverted_2x2x1")
            {
                // The two slope sizes swap extents: 2x2x1 uses x=1, y=0.5, z=1, and 1x1x2 uses
                // x=0.5, y=1, z=0.5. Bottom points sit only on the -z edge, while top points cover
                // both z edges.
                bool twoWide = id.EndsWith("2x2x1", StringComparison.Ordinal);
                float x = twoWide ? 1f : 0.5f;
                float y = twoWide ? 0.5f : 1f;
                float z = twoWide ? 1f : 0.5f;
                added += Add(prefab, new Vector3(x, -y, -z), "$hud_snappoint_bottom 1");
                added += Add(prefab, new Vector3(-x, -y, -z), "$hud_snappoint_bottom 2");
                added += Add(prefab, new Vector3(x, y, -z), "$hud_snappoint_top 1");
                added += Add(prefab, new Vector3(-x, y, -z), "$hud_snappoint_top 2");
                added += Add(prefab, new Vector3(x, y, z), "$hud_snappoint_top 3");
                added += Add(prefab, new Vector3(-x, y, z), "$hud_snappoint_top 4");
            }
            else if (id == "MM_BlackMarble_creep_stair")
            {
                // Top points lie at y=1 along z=-1; bottom points lie at y=0 on both z edges, and
                // those at z=-1 also carry the inner label.
                added += Add(prefab, new Vector3(-1, 1, -1), "$hud_snappoint_top 1");
                added += Add(prefab, new Vector3(1, 1, -1), "$hud_snappoint_top 2");
                added += Add(prefab, new Vector3(-1, 0, 1), "$hud_snappoint_bottom 1");
                added += Add(prefab, new Vector3(1, 0, 1), "$hud_snappoint_bottom 2");
                added += Add(prefab, new Vector3(-1, 0, -1), "$hud_snappoint_bottom $hud_snappoint_inner 1");
                added += Add(prefab, new Vector3(1, 0, -1), "$hud_snappoint_bottom $hud_snappoint_inner 2");
            }
            return added;
        }
        /// <summary>
        /// Adds four bottom corners at y=-1 with x and z at ±1. If any corner is already taken, the
        /// count falls short of 4 and the method throws, so a second call on the same prefab
        /// throws.
        /// </summary>
        internal static int AddPostFoundation(GameObject prefab)
        {
            if (!prefab || prefab.name != "MM_BlackMarble_post01") throw new InvalidOperationException("Unexpected post prefab identity.");
            int added = 0; int index = 0;
            foreach (int x in new[] { 1, -1 })
                foreach (int z in new[] { 1, -1 })
                    added += Add(prefab, new Vector3(x, -1, z), "$hud_snappoint_bottom " + (++index));
            if (added != 4) throw new InvalidOperationException("Expected four new post foundation snaps.");
            return added;
        }
        /// <summary>
        /// Returns 0 without adding anything when a tagged descendant other than the root already
        /// lies within 0.001 of p in root space; otherwise it returns 1. Points added earlier in
        /// the same run are matched too, which makes repeated calls add nothing.
        /// </summary>
        private static int Add(GameObject prefab, Vector3 p, string name)
        {
            foreach (Transform t in prefab.GetComponentsInChildren<Transform>(true))
                if (t != prefab.transform && t.CompareTag("snappoint") && (prefab.transform.InverseTransformPoint(t.position) - p).sqrMagnitude <= 0.000001f) return 0;
            // The object is deactivated before parenting. Passing false to SetParent makes
            // localPosition equal p in root space, and it copies the root's layer and takes the
            // tag that both Add and InspectSafe look for.
            var go = new GameObject(name); go.SetActive(false); go.transform.SetParent(prefab.transform, false); go.transform.localPosition = p; go.layer = prefab.layer; go.tag = "snappoint";
            return 1;
        }
    }
}
