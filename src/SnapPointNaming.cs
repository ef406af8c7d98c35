/*
 * Renames the snap-point markers of the custom prefabs in one all-or-nothing pass, driven by a
 * hard-coded table of expected markers for each prefab. Apply walks the prefab names from
 * SnapDiagnostics.Targets and looks each one up in Profiles. It fetches the prefab through
 * Jotunn's PrefabManager and pairs its snappoint-tagged transforms with the table rows by their
 * position in the list. Each pair must match on index, current name, root-local position and
 * uniqueness, and the grand totals must equal fixed counts, before any name is written. A mismatch
 * throws InvalidOperationException and nothing is renamed; success writes the new names and logs
 * one summary line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using Jotunn.Managers;
using UnityEngine;

namespace MissingMarble;

/// <summary>
/// Standardizes the authored snap marker names on the 27 custom pieces after
/// verifying each marker's index, original name and local position.
/// </summary>
internal static class SnapPointNaming
{
    /// <summary>
    /// One expected snap marker: its slot in the prefab's list of tagged transforms, its position
    /// relative to the prefab root, the name it must have now and the name it receives. A row whose
    /// Before equals After is checked but keeps its name; these rows are the 64 reported as
    /// retained in the log line.
    /// </summary>
    private sealed class Entry
    {
        /// <summary>
        /// Must equal both the row's position in its array and the marker's position in the
        /// tagged-transform list, so a row placed out of order fails instead of being paired with
        /// the wrong marker.
        /// </summary>
        internal readonly int Index;
        /// <summary>
        /// Compared in the prefab root's local space, not as the marker's own localPosition. A
        /// marker nested under an offset child is therefore still described in root coordinates.
        /// </summary>
        internal readonly Vector3 Position;
        /// <summary>
        /// Compared with marker.name by ordinal string equality. A marker that has already been
        /// renamed no longer matches, so a row only validates a prefab whose markers still carry
        /// their original names.
        /// </summary>
        internal readonly string Before;
        /// <summary>
        /// Written to marker.name only when it differs from Before. For example,
        /// MM_BlackMarble_tile_floor_1x1 row 0 changes from "_snappoint" to "$hud_snappoint_corner
        /// 1".
        /// </summary>
        internal readonly string After;

        /// <summary>
        /// Stores the four values as given; every check on them happens in Apply against the live
        /// prefab.
        /// </summary>
        internal Entry(int index, Vector3 position, string before, string after)
        {
            Index = index;
            Position = position;
            Before = before;
            After = after;
        }
    }

    /// <summary>
    /// Keyed by exact prefab name with an ordinal comparer, so lookups are case-sensitive and
    /// culture-independent. Each array runs in index order, matching the order in which the
    /// prefab's tagged transforms are returned. The table holds 27 prefabs and 208 rows, and 144 of
    /// those rows have After different from Before; Apply checks all three totals.
    /// MM_Dvergr_WispLight_Large has an empty array and passes only with zero tagged transforms. In
    /// MM_BlackMarble_out_2, rows 2 and 3 share one Before name, so index and position, not name,
    /// tell those two markers apart.
    /// </summary>
    private static readonly Dictionary<string, Entry[]> Profiles =
        new(StringComparer.Ordinal)
        {
            {
                "MM_BlackMarble_2x2x1",
                new[]
                {
                    new Entry(0, new Vector3(1f, 1f, 0.5f), "$hud_snappoint_top 1", "$hud_snappoint_top 1"),
                    new Entry(1, new Vector3(1f, 1f, -0.5f), "$hud_snappoint_top 2", "$hud_snappoint_top 2"),
                    new Entry(2, new Vector3(1f, -1f, 0.5f), "$hud_snappoint_bottom 1", "$hud_snappoint_bottom 1"),
                    new Entry(3, new Vector3(1f, -1f, -0.5f), "$hud_snappoint_bottom 2", "$hud_snappoint_bottom 2"),
                    new Entry(4, new Vector3(-1f, 1f, 0.5f), "$hud_snappoint_top 3", "$hud_snappoint_top 3"),
                    new Entry(5, new Vector3(-1f, 1f, -0.5f), "$hud_snappoint_top 4", "$hud_snappoint_top 4"),
                    new Entry(6, new Vector3(-1f, -1f, 0.5f), "$hud_snappoint_bottom 3", "$hud_snappoint_bottom 3"),
                    new Entry(7, new Vector3(-1f, -1f, -0.5f), "$hud_snappoint_bottom 4", "$hud_snappoint_bottom 4")
                }
            },
            {
                "MM_BlackMarble_2x2_enforced",
                new[]
                {
                    new Entry(0, new Vector3(1f, 1f, 1f), "_snappoint", "$hud_snappoint_top 1"),
                    new Entry(1, new Vector3(1f, 1f, -1f), "_snappoint (1)", "$hud_snappoint_top 2"),
                    new Entry(2, new Vector3(1f, -1f, 1f), "_snappoint (2)", "$hud_snappoint_bottom 1"),
                    new Entry(3, new Vector3(1f, -1f, -1f), "_snappoint (3)", "$hud_snappoint_bottom 2"),
                    new Entry(4, new Vector3(-1f, 1f, 1f), "_snappoint (4)", "$hud_snappoint_top 3"),
                    new Entry(5, new Vector3(-1f, 1f, -1f), "_snappoint (5)", "$hud_snappoint_top 4"),
                    new Entry(6, new Vector3(-1f, -1f, 1f), "_snappoint (6)", "$hud_snappoint_bottom 3"),
                    new Entry(7, new Vector3(-1f, -1f, -1f), "_snappoint (7)", "$hud_snappoint_bottom 4")
                }
            },
            {
                "MM_BlackMarble_base_2",
                new[]
                {
                    new Entry(0, new Vector3(0f, 1f, 1f), "$hud_snappoint_top $hud_snappoint_edge 1", "$hud_snappoint_top $hud_snappoint_edge 1"),
                    new Entry(1, new Vector3(0f, 1f, -1f), "$hud_snappoint_top $hud_snappoint_edge 2", "$hud_snappoint_top $hud_snappoint_edge 2"),
                    new Entry(2, new Vector3(1f, -1f, 1f), "$hud_snappoint_bottom $hud_snappoint_edge 1", "$hud_snappoint_bottom $hud_snappoint_edge 1"),
                    new Entry(3, new Vector3(1f, -1f, -1f), "$hud_snappoint_bottom $hud_snappoint_edge 2", "$hud_snappoint_bottom $hud_snappoint_edge 2"),
                    new Entry(4, new Vector3(-1f, 1f, 1f), "$hud_snappoint_top $hud_snappoint_inner 1", "$hud_snappoint_top $hud_snappoint_inner 1"),
                    new Entry(5, new Vector3(-1f, 1f, -1f), "$hud_snappoint_top $hud_snappoint_inner 2", "$hud_snappoint_top $hud_snappoint_inner 2"),
                    new Entry(6, new Vector3(-1f, -1f, 1f), "$hud_snappoint_bottom $hud_snappoint_inner 1", "$hud_snappoint_bottom $hud_snappoint_inner 1"),
                    new Entry(7, new Vector3(-1f, -1f, -1f), "$hud_snappoint_bottom $hud_snappoint_inner 2", "$hud_snappoint_bottom $hud_snappoint_inner 2"),
                    new Entry(8, new Vector3(0f, 1f, 0f), "$hud_snappoint_top $hud_snappoint_edge", "$hud_snappoint_top $hud_snappoint_edge 3"),
                    new Entry(9, new Vector3(-1f, 1f, 0f), "$hud_snappoint_top $hud_snappoint_inner", "$hud_snappoint_top $hud_snappoint_inner 3"),
                    new Entry(10, new Vector3(1f, -1f, 0f), "$hud_snappoint_bottom $hud_snappoint_edge", "$hud_snappoint_bottom $hud_snappoint_edge 3"),
                    new Entry(11, new Vector3(-1f, -1f, 0f), "$hud_snappoint_bottom $hud_snappoint_inner", "$hud_snappoint_bottom $hud_snappoint_inner 3")
                }
            },
            {
                "MM_BlackMarble_column_3",
                new[]
                {
                    new Entry(0, new Vector3(-1f, -4f, -1f), "$hud_snappoint_bottom 0-0", "$hud_snappoint_bottom $hud_snappoint_corner 4"),
                    new Entry(1, new Vector3(-1f, -4f, 0f), "$hud_snappoint_bottom 0-1", "$hud_snappoint_bottom $hud_snappoint_edge 3"),
                    new Entry(2, new Vector3(-1f, -4f, 1f), "$hud_snappoint_bottom 0-2", "$hud_snappoint_bottom $hud_snappoint_corner 3"),
                    new Entry(3, new Vector3(0f, -4f, -1f), "$hud_snappoint_bottom 1-0", "$hud_snappoint_bottom $hud_snappoint_edge 2"),
                    new Entry(4, new Vector3(0f, -4f, 0f), "$hud_snappoint_bottom 1-1", "$hud_snappoint_bottom $hud_snappoint_center"),
                    new Entry(5, new Vector3(0f, -4f, 1f), "$hud_snappoint_bottom 1-2", "$hud_snappoint_bottom $hud_snappoint_edge 4"),
                    new Entry(6, new Vector3(1f, -4f, -1f), "$hud_snappoint_bottom 2-0", "$hud_snappoint_bottom $hud_snappoint_corner 2"),
                    new Entry(7, new Vector3(1f, -4f, 0f), "$hud_snappoint_bottom 2-1", "$hud_snappoint_bottom $hud_snappoint_edge 1"),
                    new Entry(8, new Vector3(1f, -4f, 1f), "$hud_snappoint_bottom 2-2", "$hud_snappoint_bottom $hud_snappoint_corner 1"),
                    new Entry(9, new Vector3(-1f, 4f, -1f), "$hud_snappoint_top 0-0", "$hud_snappoint_top $hud_snappoint_corner 4"),
                    new Entry(10, new Vector3(-1f, 4f, 0f), "$hud_snappoint_top 0-1", "$hud_snappoint_top $hud_snappoint_edge 3"),
                    new Entry(11, new Vector3(-1f, 4f, 1f), "$hud_snappoint_top 0-2", "$hud_snappoint_top $hud_snappoint_corner 3"),
                    new Entry(12, new Vector3(0f, 4f, -1f), "$hud_snappoint_top 1-0", "$hud_snappoint_top $hud_snappoint_edge 2"),
                    new Entry(13, new Vector3(0f, 4f, 0f), "$hud_snappoint_top 1-1", "$hud_snappoint_top $hud_snappoint_center"),
                    new Entry(14, new Vector3(0f, 4f, 1f), "$hud_snappoint_top 1-2", "$hud_snappoint_top $hud_snappoint_edge 4"),
                    new Entry(15, new Vector3(1f, 4f, -1f), "$hud_snappoint_top 2-0", "$hud_snappoint_top $hud_snappoint_corner 2"),
                    new Entry(16, new Vector3(1f, 4f, 0f), "$hud_snappoint_top 2-1", "$hud_snappoint_top $hud_snappoint_edge 1"),
                    new Entry(17, new Vector3(1f, 4f, 1f), "$hud_snappoint_top 2-2", "$hud_snappoint_top $hud_snappoint_corner 1")
                }
            },
            {
                "MM_BlackMarble_floor_large",
                new[]
                {
                    new Entry(0, new Vector3(4f, 1f, 4f), "_snappoint (3)", "$hud_snappoint_top 1"),
                    new Entry(1, new Vector3(4f, -1f, 4f), "_snappoint (4)", "$hud_snappoint_bottom 1"),
                    new Entry(2, new Vector3(4f, 1f, -4f), "_snappoint (5)", "$hud_snappoint_top 2"),
                    new Entry(3, new Vector3(4f, -1f, -4f), "_snappoint (6)", "$hud_snappoint_bottom 2"),
                    new Entry(4, new Vector3(-4f, 1f, 4f), "_snappoint (7)", "$hud_snappoint_top 3"),
                    new Entry(5, new Vector3(-4f, -1f, 4f), "_snappoint (8)", "$hud_snappoint_bottom 3"),
                    new Entry(6, new Vector3(-4f, 1f, -4f), "_snappoint (9)", "$hud_snappoint_top 4"),
                    new Entry(7, new Vector3(-4f, -1f, -4f), "_snappoint (10)", "$hud_snappoint_bottom 4")
                }
            },
            {
                "MM_BlackMarble_out_2",
                new[]
                {
                    new Entry(0, new Vector3(1f, 1f, 1f), "$hud_snappoint_top $hud_snappoint_edge 1", "$hud_snappoint_top $hud_snappoint_edge 1"),
                    new Entry(1, new Vector3(1f, 1f, -1f), "$hud_snappoint_top $hud_snappoint_edge 2", "$hud_snappoint_top $hud_snappoint_edge 2"),
                    new Entry(2, new Vector3(0f, -1f, 1f), "$hud_snappoint_bottom $hud_snappoint_edge 1", "$hud_snappoint_bottom $hud_snappoint_edge 1"),
                    new Entry(3, new Vector3(0f, -1f, -1f), "$hud_snappoint_bottom $hud_snappoint_edge 1", "$hud_snappoint_bottom $hud_snappoint_edge 2"),
                    new Entry(4, new Vector3(-1f, 1f, 1f), "$hud_snappoint_top $hud_snappoint_inner 1", "$hud_snappoint_top $hud_snappoint_inner 1"),
                    new Entry(5, new Vector3(-1f, 1f, -1f), "$hud_snappoint_top $hud_snappoint_inner 2", "$hud_snappoint_top $hud_snappoint_inner 2"),
                    new Entry(6, new Vector3(-1f, -1f, 1f), "$hud_snappoint_bottom $hud_snappoint_inner 1", "$hud_snappoint_bottom $hud_snappoint_inner 1"),
                    new Entry(7, new Vector3(-1f, -1f, -1f), "$hud_snappoint_bottom $hud_snappoint_inner 2", "$hud_snappoint_bottom $hud_snappoint_inner 2")
                }
            },
            {
                "MM_BlackMarble_slope_1x2",
                new[]
                {
                    new Entry(0, new Vector3(0.5f, -1f, -0.5f), "_snappoint (1)", "$hud_snappoint_bottom 1"),
                    new Entry(1, new Vector3(-0.5f, -1f, -0.5f), "_snappoint (2)", "$hud_snappoint_bottom 2"),
                    new Entry(2, new Vector3(0.5f, -1f, 0.5f), "_snappoint (3)", "$hud_snappoint_bottom 3"),
                    new Entry(3, new Vector3(-0.5f, -1f, 0.5f), "_snappoint (4)", "$hud_snappoint_bottom 4"),
                    new Entry(4, new Vector3(0.5f, 1f, 0.5f), "_snappoint (5)", "$hud_snappoint_top 1"),
                    new Entry(5, new Vector3(-0.5f, 1f, 0.5f), "_snappoint (6)", "$hud_snappoint_top 2")
                }
            },
            {
                "MM_BlackMarble_slope_inverted_1x2",
                new[]
                {
                    new Entry(0, new Vector3(0.5f, -1f, -0.5f), "_snappoint (1)", "$hud_snappoint_bottom 1"),
                    new Entry(1, new Vector3(-0.5f, -1f, -0.5f), "_snappoint (2)", "$hud_snappoint_bottom 2"),
                    new Entry(2, new Vector3(0.5f, 1f, -0.5f), "_snappoint (3)", "$hud_snappoint_top 1"),
                    new Entry(3, new Vector3(-0.5f, 1f, -0.5f), "_snappoint (4)", "$hud_snappoint_top 2"),
                    new Entry(4, new Vector3(0.5f, 1f, 0.5f), "_snappoint (5)", "$hud_snappoint_top 3"),
                    new Entry(5, new Vector3(-0.5f, 1f, 0.5f), "_snappoint (6)", "$hud_snappoint_top 4")
                }
            },
            {
                "MM_BlackMarble_stair_corner",
                new[]
                {
                    new Entry(0, new Vector3(-1f, 1f, -1f), "_snappoint (4)", "$hud_snappoint_top 1"),
                    new Entry(1, new Vector3(1f, 1f, -1f), "_snappoint (5)", "$hud_snappoint_top 2"),
                    new Entry(2, new Vector3(-1f, 0f, 1f), "_snappoint (3)", "$hud_snappoint_bottom 1"),
                    new Entry(3, new Vector3(1f, 0f, 1f), "_snappoint (6)", "$hud_snappoint_bottom 2"),
                    new Entry(4, new Vector3(-1f, 0f, -1f), "_snappoint (7)", "$hud_snappoint_bottom $hud_snappoint_inner 1"),
                    new Entry(5, new Vector3(1f, 0f, -1f), "_snappoint (8)", "$hud_snappoint_bottom $hud_snappoint_inner 2"),
                    new Entry(6, new Vector3(0f, 1f, -1f), "$hud_snappoint_top 3", "$hud_snappoint_top 3"),
                    new Entry(7, new Vector3(0f, 0f, -1f), "$hud_snappoint_bottom 5", "$hud_snappoint_bottom $hud_snappoint_inner 3"),
                    new Entry(8, new Vector3(0f, 0f, 1f), "$hud_snappoint_bottom 6", "$hud_snappoint_bottom 3"),
                    new Entry(9, new Vector3(-1f, 0f, 0f), "$hud_snappoint_bottom 7", "$hud_snappoint_bottom 4"),
                    new Entry(10, new Vector3(1f, 0f, 0f), "$hud_snappoint_bottom 8", "$hud_snappoint_bottom 5")
                }
            },
            {
                "MM_BlackMarble_stair_corner_left",
                new[]
                {
                    new Entry(0, new Vector3(-1f, 1f, -1f), "_snappoint (4)", "$hud_snappoint_top 1"),
                    new Entry(1, new Vector3(1f, 1f, -1f), "_snappoint (5)", "$hud_snappoint_top 2"),
                    new Entry(2, new Vector3(-1f, 0f, 1f), "_snappoint (3)", "$hud_snappoint_bottom 1"),
                    new Entry(3, new Vector3(1f, 0f, 1f), "_snappoint (6)", "$hud_snappoint_bottom 2"),
                    new Entry(4, new Vector3(-1f, 0f, -1f), "_snappoint (7)", "$hud_snappoint_bottom $hud_snappoint_inner 1"),
                    new Entry(5, new Vector3(1f, 0f, -1f), "_snappoint (8)", "$hud_snappoint_bottom $hud_snappoint_inner 2"),
                    new Entry(6, new Vector3(0f, 1f, -1f), "$hud_snappoint_top 3", "$hud_snappoint_top 3"),
                    new Entry(7, new Vector3(0f, 0f, -1f), "$hud_snappoint_bottom 5", "$hud_snappoint_bottom $hud_snappoint_inner 3"),
                    new Entry(8, new Vector3(0f, 0f, 1f), "$hud_snappoint_bottom 6", "$hud_snappoint_bottom 3"),
                    new Entry(9, new Vector3(-1f, 0f, 0f), "$hud_snappoint_bottom 7", "$hud_snappoint_bottom 4"),
                    new Entry(10, new Vector3(1f, 0f, 0f), "$hud_snappoint_bottom 8", "$hud_snappoint_bottom 5")
                }
            },
            {
                "MM_BlackMarble_tile_floor_1x1",
                new[]
                {
                    new Entry(0, new Vector3(0.5f, 0f, 0.5f), "_snappoint", "$hud_snappoint_corner 1"),
                    new Entry(1, new Vector3(0.5f, 0f, -0.5f), "_snappoint (1)", "$hud_snappoint_corner 2"),
                    new Entry(2, new Vector3(-0.5f, 0f, 0.5f), "_snappoint (2)", "$hud_snappoint_corner 3"),
                    new Entry(3, new Vector3(-0.5f, 0f, -0.5f), "_snappoint (3)", "$hud_snappoint_corner 4")
                }
            },
            {
                "MM_BlackMarble_tile_floor_2x2",
                new[]
                {
                    new Entry(0, new Vector3(1f, 0f, 1f), "_snappoint", "$hud_snappoint_corner 1"),
                    new Entry(1, new Vector3(1f, 0f, -1f), "_snappoint (1)", "$hud_snappoint_corner 2"),
                    new Entry(2, new Vector3(-1f, 0f, 1f), "_snappoint (2)", "$hud_snappoint_corner 3"),
                    new Entry(3, new Vector3(-1f, 0f, -1f), "_snappoint (3)", "$hud_snappoint_corner 4")
                }
            },
            {
                "MM_BlackMarble_tile_wall_1x1",
                new[]
                {
                    new Entry(0, new Vector3(0.5f, 0f, 0f), "_snappoint", "$hud_snappoint_bottom 1"),
                    new Entry(1, new Vector3(0.5f, 1f, 0f), "_snappoint (1)", "$hud_snappoint_top 1"),
                    new Entry(2, new Vector3(-0.5f, 0f, 0f), "_snappoint (2)", "$hud_snappoint_bottom 3"),
                    new Entry(3, new Vector3(-0.5f, 1f, 0f), "_snappoint (3)", "$hud_snappoint_top 3"),
                    new Entry(4, new Vector3(0.5f, 0f, -0.2f), "_snappoint (4)", "$hud_snappoint_bottom 2"),
                    new Entry(5, new Vector3(0.5f, 1f, -0.2f), "_snappoint (5)", "$hud_snappoint_top 2"),
                    new Entry(6, new Vector3(-0.5f, 0f, -0.2f), "_snappoint (6)", "$hud_snappoint_bottom 4"),
                    new Entry(7, new Vector3(-0.5f, 1f, -0.2f), "_snappoint (7)", "$hud_snappoint_top 4")
                }
            },
            {
                "MM_BlackMarble_tile_wall_2x2",
                new[]
                {
                    new Entry(0, new Vector3(1f, 0f, 0f), "_snappoint", "$hud_snappoint_bottom 1"),
                    new Entry(1, new Vector3(1f, 2f, 0f), "_snappoint (1)", "$hud_snappoint_top 1"),
                    new Entry(2, new Vector3(-1f, 0f, 0f), "_snappoint (2)", "$hud_snappoint_bottom 3"),
                    new Entry(3, new Vector3(-1f, 2f, 0f), "_snappoint (3)", "$hud_snappoint_top 3"),
                    new Entry(4, new Vector3(1f, 0f, -0.2f), "_snappoint (4)", "$hud_snappoint_bottom 2"),
                    new Entry(5, new Vector3(1f, 2f, -0.2f), "_snappoint (5)", "$hud_snappoint_top 2"),
                    new Entry(6, new Vector3(-1f, 0f, -0.2f), "_snappoint (6)", "$hud_snappoint_bottom 4"),
                    new Entry(7, new Vector3(-1f, 2f, -0.2f), "_snappoint (7)", "$hud_snappoint_top 4")
                }
            },
            {
                "MM_BlackMarble_tile_wall_2x4",
                new[]
                {
                    new Entry(0, new Vector3(1f, 0f, 0f), "_snappoint", "$hud_snappoint_bottom 1"),
                    new Entry(1, new Vector3(1f, 4f, 0f), "_snappoint (1)", "$hud_snappoint_top 1"),
                    new Entry(2, new Vector3(-1f, 0f, 0f), "_snappoint (2)", "$hud_snappoint_bottom 3"),
                    new Entry(3, new Vector3(-1f, 4f, 0f), "_snappoint (3)", "$hud_snappoint_top 3"),
                    new Entry(4, new Vector3(1f, 0f, -0.2f), "_snappoint (4)", "$hud_snappoint_bottom 2"),
                    new Entry(5, new Vector3(1f, 4f, -0.2f), "_snappoint (5)", "$hud_snappoint_top 2"),
                    new Entry(6, new Vector3(-1f, 0f, -0.2f), "_snappoint (6)", "$hud_snappoint_bottom 4"),
                    new Entry(7, new Vector3(-1f, 4f, -0.2f), "_snappoint (7)", "$hud_snappoint_top 4")
                }
            },
            {
                "MM_BlackMarble_creep_4x1x1",
                new[]
                {
                    new Entry(0, new Vector3(-0.5f, 2f, -0.5f), "$hud_snappoint_top 1", "$hud_snappoint_top 4"),
                    new Entry(1, new Vector3(-0.5f, 2f, 0.5f), "$hud_snappoint_top 2", "$hud_snappoint_top 3"),
                    new Entry(2, new Vector3(0.5f, 2f, -0.5f), "$hud_snappoint_top 3", "$hud_snappoint_top 2"),
                    new Entry(3, new Vector3(0.5f, 2f, 0.5f), "$hud_snappoint_top 4", "$hud_snappoint_top 1"),
                    new Entry(4, new Vector3(-0.5f, -2f, -0.5f), "$hud_snappoint_bottom 1", "$hud_snappoint_bottom 4"),
                    new Entry(5, new Vector3(-0.5f, -2f, 0.5f), "$hud_snappoint_bottom 2", "$hud_snappoint_bottom 3"),
                    new Entry(6, new Vector3(0.5f, -2f, -0.5f), "$hud_snappoint_bottom 3", "$hud_snappoint_bottom 2"),
                    new Entry(7, new Vector3(0.5f, -2f, 0.5f), "$hud_snappoint_bottom 4", "$hud_snappoint_bottom 1"),
                    new Entry(8, new Vector3(-0.5f, 0f, -0.5f), "$hud_snappoint_edge 1", "$hud_snappoint_edge 4"),
                    new Entry(9, new Vector3(-0.5f, 0f, 0.5f), "$hud_snappoint_edge 2", "$hud_snappoint_edge 3"),
                    new Entry(10, new Vector3(0.5f, 0f, -0.5f), "$hud_snappoint_edge 3", "$hud_snappoint_edge 2"),
                    new Entry(11, new Vector3(0.5f, 0f, 0.5f), "$hud_snappoint_edge 4", "$hud_snappoint_edge 1")
                }
            },
            {
                "MM_BlackMarble_creep_4x2x1",
                new[]
                {
                    new Entry(0, new Vector3(-1f, 2f, -0.5f), "$hud_snappoint_top 1", "$hud_snappoint_top 4"),
                    new Entry(1, new Vector3(-1f, 2f, 0.5f), "$hud_snappoint_top 2", "$hud_snappoint_top 3"),
                    new Entry(2, new Vector3(1f, 2f, -0.5f), "$hud_snappoint_top 3", "$hud_snappoint_top 2"),
                    new Entry(3, new Vector3(1f, 2f, 0.5f), "$hud_snappoint_top 4", "$hud_snappoint_top 1"),
                    new Entry(4, new Vector3(-1f, -2f, -0.5f), "$hud_snappoint_bottom 1", "$hud_snappoint_bottom 4"),
                    new Entry(5, new Vector3(-1f, -2f, 0.5f), "$hud_snappoint_bottom 2", "$hud_snappoint_bottom 3"),
                    new Entry(6, new Vector3(1f, -2f, -0.5f), "$hud_snappoint_bottom 3", "$hud_snappoint_bottom 2"),
                    new Entry(7, new Vector3(1f, -2f, 0.5f), "$hud_snappoint_bottom 4", "$hud_snappoint_bottom 1"),
                    new Entry(8, new Vector3(-1f, 0f, -0.5f), "$hud_snappoint_edge 1", "$hud_snappoint_edge 4"),
                    new Entry(9, new Vector3(-1f, 0f, 0.5f), "$hud_snappoint_edge 2", "$hud_snappoint_edge 3"),
                    new Entry(10, new Vector3(1f, 0f, -0.5f), "$hud_snappoint_edge 3", "$hud_snappoint_edge 2"),
                    new Entry(11, new Vector3(1f, 0f, 0.5f), "$hud_snappoint_edge 4", "$hud_snappoint_edge 1")
                }
            },
            {
                "MM_BlackMarble_creep_slope_inverted_1x1x2",
                new[]
                {
                    new Entry(0, new Vector3(0.5f, -1f, -0.5f), "$hud_snappoint_bottom 1", "$hud_snappoint_bottom 1"),
                    new Entry(1, new Vector3(-0.5f, -1f, -0.5f), "$hud_snappoint_bottom 2", "$hud_snappoint_bottom 2"),
                    new Entry(2, new Vector3(0.5f, 1f, -0.5f), "$hud_snappoint_top 1", "$hud_snappoint_top 1"),
                    new Entry(3, new Vector3(-0.5f, 1f, -0.5f), "$hud_snappoint_top 2", "$hud_snappoint_top 2"),
                    new Entry(4, new Vector3(0.5f, 1f, 0.5f), "$hud_snappoint_top 3", "$hud_snappoint_top 3"),
                    new Entry(5, new Vector3(-0.5f, 1f, 0.5f), "$hud_snappoint_top 4", "$hud_snappoint_top 4")
                }
            },
            {
                "MM_BlackMarble_creep_slope_inverted_2x2x1",
                new[]
                {
                    new Entry(0, new Vector3(1f, -0.5f, -1f), "$hud_snappoint_bottom 1", "$hud_snappoint_bottom 1"),
                    new Entry(1, new Vector3(-1f, -0.5f, -1f), "$hud_snappoint_bottom 2", "$hud_snappoint_bottom 2"),
                    new Entry(2, new Vector3(1f, 0.5f, -1f), "$hud_snappoint_top 1", "$hud_snappoint_top 1"),
                    new Entry(3, new Vector3(-1f, 0.5f, -1f), "$hud_snappoint_top 2", "$hud_snappoint_top 2"),
                    new Entry(4, new Vector3(1f, 0.5f, 1f), "$hud_snappoint_top 3", "$hud_snappoint_top 3"),
                    new Entry(5, new Vector3(-1f, 0.5f, 1f), "$hud_snappoint_top 4", "$hud_snappoint_top 4")
                }
            },
            {
                "MM_BlackMarble_creep_stair",
                new[]
                {
                    new Entry(0, new Vector3(-1f, 1f, -1f), "$hud_snappoint_top 1", "$hud_snappoint_top 1"),
                    new Entry(1, new Vector3(1f, 1f, -1f), "$hud_snappoint_top 2", "$hud_snappoint_top 2"),
                    new Entry(2, new Vector3(-1f, 0f, 1f), "$hud_snappoint_bottom 1", "$hud_snappoint_bottom 1"),
                    new Entry(3, new Vector3(1f, 0f, 1f), "$hud_snappoint_bottom 2", "$hud_snappoint_bottom 2"),
                    new Entry(4, new Vector3(-1f, 0f, -1f), "$hud_snappoint_bottom $hud_snappoint_inner 1", "$hud_snappoint_bottom $hud_snappoint_inner 1"),
                    new Entry(5, new Vector3(1f, 0f, -1f), "$hud_snappoint_bottom $hud_snappoint_inner 2", "$hud_snappoint_bottom $hud_snappoint_inner 2")
                }
            },
            {
                "MM_BlackMarble_head01",
                new[]
                {
                    new Entry(0, new Vector3(0.5f, 0.5f, 0.5f), "_snappoint", "$hud_snappoint_top 1"),
                    new Entry(1, new Vector3(0.5f, 0.5f, -0.5f), "_snappoint (1)", "$hud_snappoint_top 2"),
                    new Entry(2, new Vector3(0.5f, -0.5f, 0.5f), "_snappoint (2)", "$hud_snappoint_bottom 1"),
                    new Entry(3, new Vector3(0.5f, -0.5f, -0.5f), "_snappoint (3)", "$hud_snappoint_bottom 2"),
                    new Entry(4, new Vector3(-0.5f, 0.5f, 0.5f), "_snappoint (4)", "$hud_snappoint_top 3"),
                    new Entry(5, new Vector3(-0.5f, 0.5f, -0.5f), "_snappoint (5)", "$hud_snappoint_top 4"),
                    new Entry(6, new Vector3(-0.5f, -0.5f, 0.5f), "_snappoint (6)", "$hud_snappoint_bottom 3"),
                    new Entry(7, new Vector3(-0.5f, -0.5f, -0.5f), "_snappoint (7)", "$hud_snappoint_bottom 4")
                }
            },
            {
                "MM_BlackMarble_head02",
                new[]
                {
                    new Entry(0, new Vector3(-0.5f, -0.5f, -0.5f), "_snappoint (7)", "$hud_snappoint_bottom 4"),
                    new Entry(1, new Vector3(-0.5f, -0.5f, 0.5f), "_snappoint (6)", "$hud_snappoint_bottom 3"),
                    new Entry(2, new Vector3(-0.5f, 0.5f, -0.5f), "_snappoint (5)", "$hud_snappoint_top 4"),
                    new Entry(3, new Vector3(-0.5f, 0.5f, 0.5f), "_snappoint (4)", "$hud_snappoint_top 3"),
                    new Entry(4, new Vector3(0.5f, -0.5f, -0.5f), "_snappoint (3)", "$hud_snappoint_bottom 2"),
                    new Entry(5, new Vector3(0.5f, -0.5f, 0.5f), "_snappoint (2)", "$hud_snappoint_bottom 1"),
                    new Entry(6, new Vector3(0.5f, 0.5f, -0.5f), "_snappoint (1)", "$hud_snappoint_top 2"),
                    new Entry(7, new Vector3(0.5f, 0.5f, 0.5f), "_snappoint", "$hud_snappoint_top 1")
                }
            },
            {
                "MM_BlackMarble_head_big01",
                new[]
                {
                    new Entry(0, new Vector3(1f, 1f, 1f), "$hud_snappoint_top 1", "$hud_snappoint_top 1"),
                    new Entry(1, new Vector3(1f, 1f, -1f), "$hud_snappoint_top 2", "$hud_snappoint_top 2"),
                    new Entry(2, new Vector3(-1f, 1f, 1f), "$hud_snappoint_top 3", "$hud_snappoint_top 3"),
                    new Entry(3, new Vector3(-1f, 1f, -1f), "$hud_snappoint_top 4", "$hud_snappoint_top 4"),
                    new Entry(4, new Vector3(1f, -1f, 1f), "$hud_snappoint_bottom 1", "$hud_snappoint_bottom 1"),
                    new Entry(5, new Vector3(1f, -1f, -1f), "$hud_snappoint_bottom 2", "$hud_snappoint_bottom 2"),
                    new Entry(6, new Vector3(-1f, -1f, 1f), "$hud_snappoint_bottom 3", "$hud_snappoint_bottom 3"),
                    new Entry(7, new Vector3(-1f, -1f, -1f), "$hud_snappoint_bottom 4", "$hud_snappoint_bottom 4")
                }
            },
            {
                "MM_BlackMarble_head_big02",
                new[]
                {
                    new Entry(0, new Vector3(1f, 1f, 1f), "$hud_snappoint_top 1", "$hud_snappoint_top 1"),
                    new Entry(1, new Vector3(1f, 1f, -1f), "$hud_snappoint_top 2", "$hud_snappoint_top 2"),
                    new Entry(2, new Vector3(-1f, 1f, 1f), "$hud_snappoint_top 3", "$hud_snappoint_top 3"),
                    new Entry(3, new Vector3(-1f, 1f, -1f), "$hud_snappoint_top 4", "$hud_snappoint_top 4"),
                    new Entry(4, new Vector3(1f, -1f, 1f), "$hud_snappoint_bottom 1", "$hud_snappoint_bottom 1"),
                    new Entry(5, new Vector3(1f, -1f, -1f), "$hud_snappoint_bottom 2", "$hud_snappoint_bottom 2"),
                    new Entry(6, new Vector3(-1f, -1f, 1f), "$hud_snappoint_bottom 3", "$hud_snappoint_bottom 3"),
                    new Entry(7, new Vector3(-1f, -1f, -1f), "$hud_snappoint_bottom 4", "$hud_snappoint_bottom 4")
                }
            },
            {
                "MM_BlackMarble_post01",
                new[]
                {
                    new Entry(0, new Vector3(0f, 3.25f, 0f), "$hud_snappoint_bottom", "$hud_snappoint_top $hud_snappoint_center"),
                    new Entry(1, new Vector3(1f, -1f, 1f), "$hud_snappoint_bottom 1", "$hud_snappoint_bottom 1"),
                    new Entry(2, new Vector3(1f, -1f, -1f), "$hud_snappoint_bottom 2", "$hud_snappoint_bottom 2"),
                    new Entry(3, new Vector3(-1f, -1f, 1f), "$hud_snappoint_bottom 3", "$hud_snappoint_bottom 3"),
                    new Entry(4, new Vector3(-1f, -1f, -1f), "$hud_snappoint_bottom 4", "$hud_snappoint_bottom 4")
                }
            },
            {
                "MM_Dvergr_WispLight",
                new[]
                {
                    new Entry(0, new Vector3(0f, 0f, 0f), "$hud_snappoint_bottom", "$hud_snappoint_bottom")
                }
            },
            {
                "MM_Dvergr_WispLight_Large",
                Array.Empty<Entry>()
            }
        };

    /// <summary>
    /// Validates every target prefab completely before renaming anything, so a run changes either
    /// all 144 names or none. The logger is used only for the final success line. Failures surface
    /// as InvalidOperationException carrying the prefab name, and a per-marker failure also reports
    /// the index, the actual name and the measured position. If GetPrefab returns the same objects
    /// on a later call, a second run cannot succeed: renamed markers no longer match Before, and
    /// the first such marker throws.
    /// </summary>
    internal static void Apply(ManualLogSource logger)
    {
        // Collects each validated marker with its row across all prefabs. Renaming is deferred to
        // the loop at the end, so a failure in a later prefab leaves earlier prefabs untouched.
        var named = new List<(Transform Marker, Entry Entry)>();
        // Shared across all prefabs, so a transform can be claimed only once. If Targets names a
        // prefab that has markers twice and the lookup returns the same object, the second pass
        // fails the uniqueness test on that prefab's first marker.
        var seenMarkers = new HashSet<Transform>();
        // Counts prefabs whose markers all passed. It must reach 27, which ties the number of
        // entries in Targets to the size of the table.
        int assets = 0;

        // The first element of each target pair is discarded, and only the prefab name drives the
        // work. The order of Targets decides which mismatch is reported first, but not whether the
        // run succeeds.
        foreach ((string _, string prefabName) in SnapDiagnostics.Targets)
        {
            // A target without a profile is an error, not a skip, so every name Targets yields
            // must appear in the table.
            if (!Profiles.TryGetValue(prefabName, out Entry[] entries))
                throw new InvalidOperationException(
                    $"Missing naming profile: {prefabName}");

            GameObject prefab = PrefabManager.Instance.GetPrefab(prefabName);
            // Unity's bool conversion makes a null or destroyed prefab fail. The name comparison
            // rejects a lookup that returned a differently named object, and the prefix test
            // limits renaming to prefabs whose names begin with MM_.
            if (!prefab || prefab.name != prefabName || !prefabName.StartsWith("MM_", StringComparison.Ordinal))
                throw new InvalidOperationException(
                    $"Custom prefab unavailable or mismatched: {prefabName}");

            // Passing true includes inactive children, so a disabled marker is still counted.
            // GetComponentsInChildren also returns the root's own Transform, so a root tagged
            // snappoint would count as a marker. Only the tag selects a transform; its name plays
            // no part until the checks below.
            Transform[] markers = prefab.GetComponentsInChildren<Transform>(true)
                .Where(t => t.CompareTag("snappoint")).ToArray();
            // The counts must match exactly before pairing, so the indexed loop can read
            // entries[i] without running past either array. A ninth tagged transform on an
            // eight-row piece, or a missing one, fails here.
            if (markers.Length != entries.Length)
                throw new InvalidOperationException(
                    $"Snap count mismatch: {prefabName}");

            // Pairs markers and rows purely by their position in the two lists.
            // MM_BlackMarble_head02 shows why order matters: its row 0 expects "_snappoint (7)" at
            // (-0.5, -0.5, -0.5), the reverse of head01. The profile therefore follows the order
            // in which the transforms come back, not the numbering inside their names.
            for (int i = 0; i < markers.Length; ++i)
            {
                Transform marker = markers[i];
                // The row is taken by loop index, not looked up by entry.Index, so the Index field
                // serves only to confirm that the array itself is in order.
                Entry entry = entries[i];
                // Converts the marker's world position into the root's space, including the root's
                // rotation and scale, so the result is comparable with the table. For
                // MM_BlackMarble_column_3 row 4, a marker at (0, -4, 0) minus the expected (0, -4,
                // 0) is zero and passes; that row then goes from "$hud_snappoint_bottom 1-1" to
                // "$hud_snappoint_bottom $hud_snappoint_center".
                Vector3 local = prefab.transform.InverseTransformPoint(marker.position);
                // Squared distance avoids a square root: a limit of 0.000001 squared units is a
                // radius of 0.001 units. An error of 0.001 on one axis sits on the limit, where float
                // rounding decides; an error of 0.002 gives 0.000004 and fails. seenMarkers.Add runs
                // last, and only when the other checks pass, because && stops at the first false.
                bool valid = entry.Index == i && marker.name == entry.Before &&
                    (local - entry.Position).sqrMagnitude <= 0.000001f && seenMarkers.Add(marker);
                // The message reports the measured name and position, not the expected ones; the
                // expected values are in Profiles[prefabName][i]. Throwing here aborts Apply
                // before any marker has been renamed.
                if (!valid)
                    throw new InvalidOperationException(
                        $"Naming baseline mismatch: {prefabName} index {i} name={marker.name} position={local}");
                // Rows that keep their name are collected too. They need no rename, but they count
                // toward the 208-row total checked after the loop.
                named.Add((marker, entry));
            }
            // Incremented only after all of this prefab's markers pass. This includes a prefab
            // with no markers, such as MM_Dvergr_WispLight_Large, which reaches here with an empty
            // loop.
            assets++;
        }

        // Counts the rows whose After differs from Before by ordinal comparison, that is, the
        // names that will change. For MM_BlackMarble_stair_corner this is 10 of 11, because only
        // row 6 keeps "$hud_snappoint_top 3". Across the whole table these counts add up to 144.
        int renamed = named.Count(p => p.Entry.Before != p.Entry.After);
        // Cross-checks the table against what was found. Profiles.Count fails if the table holds a
        // profile that no target reaches, which would otherwise go unnoticed. named.Count and
        // renamed confirm that all 208 rows, 144 of them renames, were matched. Any change to the
        // table or to Targets needs these four numbers and the log text updated together.
        if (assets != 27 || Profiles.Count != 27 || named.Count != 208 || renamed != 144)
            throw new InvalidOperationException("Naming specification totals mismatch.");

        // Runs only after every check has passed, and skips rows whose Before equals After. In
        // MM_BlackMarble_creep_4x1x1 the numbering is reversed: the marker named
        // "$hud_snappoint_top 1" becomes "$hud_snappoint_top 4", and "top 4" becomes "top 1". Each
        // rename follows the pairing made earlier instead of finding markers by name, so the two
        // changes cannot interfere with each other.
        foreach ((Transform marker, Entry entry) in named)
            if (entry.Before != entry.After) marker.name = entry.After;

        // The totals in this message are literals, not the computed counts. They agree with the
        // checked values only because the check above throws otherwise; retained is 208 minus 144.
        logger.LogInfo(
            "Missing Marble: naming standardized; assets=27, snaps=208, renamed=144, retained=64.");
    }
}
