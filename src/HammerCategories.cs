/*
 * Chooses how the mod's pieces are categorised on the hammer, and which usage flags they carry.
 * Initialize either stays in dedicated mode or, for vanilla mode, checks that four native
 * reference prefabs have the expected categories. It then maps group names to those categories and
 * confirms that the usage table matches the ProductionIcons id lists. Any failure drops back to
 * dedicated mode. For and ApplyUsage read the resulting state during registration, and Report
 * afterwards counts what actually got registered. Initialize must run before the others, since
 * they depend on the state it sets.
 */
using BepInEx.Logging;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

namespace MissingMarble;

internal static class HammerCategories
{
    /// <summary>
    /// Filled only by Resolve during Initialize, mapping Architecture, Stairs, Decor and Lighting
    /// to native categories. It is cleared whenever vanilla mode cannot be established.
    /// </summary>
    private static readonly Dictionary<string, Piece.PieceCategory> Categories = new();
    /// <summary>
    /// Set to true only after every reference and the usage matrix pass. For, ApplyUsage and Report
    /// all branch on it.
    /// </summary>
    private static bool vanilla;
    /// <summary>
    /// Holds exactly one entry for each of the 27 registered ids. The numeric flag values are
    /// applied as they stand, and only in vanilla mode.
    /// </summary>
    private static readonly Dictionary<string, Piece.UsageTagFlags> Usage = new()
    {
        { "MM_BlackMarble_2x2x1", (Piece.UsageTagFlags)92 },
        { "MM_BlackMarble_2x2_enforced", (Piece.UsageTagFlags)92 },
        { "MM_BlackMarble_base_2", (Piece.UsageTagFlags)68 },
        { "MM_BlackMarble_column_3", (Piece.UsageTagFlags)68 },
        { "MM_BlackMarble_out_2", (Piece.UsageTagFlags)68 },
        { "MM_BlackMarble_post01", (Piece.UsageTagFlags)68 },
        { "MM_BlackMarble_floor_large", (Piece.UsageTagFlags)76 },
        { "MM_BlackMarble_tile_floor_1x1", (Piece.UsageTagFlags)76 },
        { "MM_BlackMarble_tile_floor_2x2", (Piece.UsageTagFlags)76 },
        { "MM_BlackMarble_slope_1x2", (Piece.UsageTagFlags)84 },
        { "MM_BlackMarble_slope_inverted_1x2", (Piece.UsageTagFlags)84 },
        { "MM_BlackMarble_tile_wall_1x1", (Piece.UsageTagFlags)84 },
        { "MM_BlackMarble_tile_wall_2x2", (Piece.UsageTagFlags)84 },
        { "MM_BlackMarble_tile_wall_2x4", (Piece.UsageTagFlags)84 },
        { "MM_BlackMarble_creep_4x1x1", (Piece.UsageTagFlags)84 },
        { "MM_BlackMarble_creep_4x2x1", (Piece.UsageTagFlags)84 },
        { "MM_BlackMarble_creep_slope_inverted_1x1x2", (Piece.UsageTagFlags)84 },
        { "MM_BlackMarble_creep_slope_inverted_2x2x1", (Piece.UsageTagFlags)84 },
        { "MM_BlackMarble_stair_corner", (Piece.UsageTagFlags)131076 },
        { "MM_BlackMarble_stair_corner_left", (Piece.UsageTagFlags)131076 },
        { "MM_BlackMarble_creep_stair", (Piece.UsageTagFlags)131076 },
        { "MM_BlackMarble_head01", (Piece.UsageTagFlags)512 },
        { "MM_BlackMarble_head02", (Piece.UsageTagFlags)512 },
        { "MM_BlackMarble_head_big01", (Piece.UsageTagFlags)512 },
        { "MM_BlackMarble_head_big02", (Piece.UsageTagFlags)512 },
        { "MM_Dvergr_WispLight", (Piece.UsageTagFlags)33024 },
        { "MM_Dvergr_WispLight_Large", (Piece.UsageTagFlags)33024 }
    };

    /// <summary>
    /// State is reset at the start, so calling this again recomputes everything from scratch.
    /// Dedicated mode returns right after the reset, leaving vanilla false.
    /// </summary>
    internal static void Initialize(HammerCategoryMode selected, bool forceFallback, ManualLogSource logger)
    {
        vanilla = false;
        Categories.Clear();
        if (selected == HammerCategoryMode.Dedicated)
        {
            logger.LogInfo("Missing Marble Hammer mode=Dedicated");
            return;
        }
        try
        {
            // Routes a forced fallback or any mode other than Vanilla into the catch block, so
            // these cases share the dedicated fallback path.
            if (forceFallback || selected != HammerCategoryMode.Vanilla) throw new System.InvalidOperationException("Forced fallback or invalid mode.");
            Resolve("Architecture", "blackmarble_1x1", Piece.PieceCategory.BuildingStonecutter, logger);
            Resolve("Stairs", "blackmarble_stair", Piece.PieceCategory.BuildingStonecutter, logger);
            Resolve("Decor", "piece_banner01", Piece.PieceCategory.Furniture, logger);
            Resolve("Lighting", "piece_groundtorch_mist", Piece.PieceCategory.Furniture, logger);
            // Runs after all four groups resolve, so vanilla is set only when both the references
            // and the matrix are valid.
            ValidateMatrix();
            vanilla = true;
            logger.LogInfo("Missing Marble Hammer mode=Vanilla; Building=21; Floor=5; Wall=11; Architecture=18; Stairs=3; Decor=4; Lighting=2; Defense=2 (planned)");
        }
        catch (System.Exception e)
        {
            // Discards groups that were partly resolved before the failure, so For sees no stale
            // entries.
            Categories.Clear();
            logger.LogWarning("Missing Marble category fallback=Dedicated; registration continues: " + e.Message);
        }
    }

    /// <summary>
    /// A missing prefab, a missing Piece or an unexpected category throws, which aborts vanilla
    /// mode as a whole.
    /// </summary>
    private static void Resolve(string group, string name, Piece.PieceCategory expected, ManualLogSource logger)
    {
        GameObject prefab = PrefabManager.Instance.GetPrefab(name);
        Piece? piece = prefab ? prefab.GetComponent<Piece>() : null;
        if (!piece || piece.m_category != expected) throw new System.InvalidOperationException("Unexpected native reference: " + name);
        Categories.Add(group, expected);
        logger.LogInfo($"Missing Marble reference: {name}; category={piece.m_category}; usage={piece.m_usage}");
    }

    /// <summary>
    /// Checks are ordinal and applied in order. "MM_Dvergr_WispLight_Large" maps to Lighting,
    /// "MM_BlackMarble_head01" to Decor, "MM_BlackMarble_creep_stair" and
    /// "MM_BlackMarble_stair_corner" to Stairs, and anything else to Architecture.
    /// </summary>
    private static string Group(string id)
    => id.StartsWith("MM_Dvergr_WispLight", System.StringComparison.Ordinal) ? "Lighting"
        : id.StartsWith("MM_BlackMarble_head", System.StringComparison.Ordinal) ? "Decor"
        : id.Contains("_stair") ? "Stairs" : "Architecture";

    /// <summary>
    /// Returns the native category's enum name in vanilla mode. Otherwise, including when a group
    /// is unresolved, it returns the dedicated category name "Missing Marble".
    /// </summary>
    internal static string For(string id)
        => vanilla && Categories.TryGetValue(Group(id), out Piece.PieceCategory value)
            ? value.ToString()
            : "Missing Marble";

    internal static void ApplyUsage(Piece piece, string id, ManualLogSource logger)
    {
        if (!vanilla) return;
        // The indexer throws for an id not in Usage. ValidateMatrix guarantees the listed ids are
        // present before vanilla mode is enabled.
        piece.m_usage = Usage[id];
        logger.LogInfo($"Missing Marble usage: {id}; category={piece.m_category}; usage={piece.m_usage}");
    }

    /// <summary>
    /// Every id across the three ProductionIcons lists must appear only once, must have a Usage
    /// entry and must have nonzero flags. The list total and Usage must both be exactly 27, so the
    /// two sets match one-to-one.
    /// </summary>
    private static void ValidateMatrix()
    {
        var ids = new HashSet<string>(System.StringComparer.Ordinal);
        foreach (string[] group in new[] { ProductionIcons.Accepted, ProductionIcons.Remaining, ProductionIcons.Retained })
            foreach (string id in group)
            {
                if (!ids.Add(id) || !Usage.ContainsKey(id) || Usage[id] == (Piece.UsageTagFlags)0)
                    throw new System.InvalidOperationException("Invalid usage matrix entry: " + id);
            }
        if (ids.Count != 27 || Usage.Count != 27) throw new System.InvalidOperationException("Invalid usage matrix size.");
    }

    internal static void Report(ManualLogSource logger)
    {
        int count = 0;
        int usage = 0;
        foreach (string[] group in new[] { ProductionIcons.Accepted, ProductionIcons.Remaining, ProductionIcons.Retained })
            foreach (string id in group)
            {
                // An id counts only if Jotunn holds it as a piece and a prefab with that name can
                // be found.
                if (PieceManager.Instance.GetPiece(id) == null || !PrefabManager.Instance.GetPrefab(id)) continue;
                count++;
                Piece? piece = PrefabManager.Instance.GetPrefab(id).GetComponent<Piece>();
                if (vanilla && piece && piece.m_usage == Usage[id]) usage++;
            }
        // Usage is checked only in vanilla mode. Registration readiness is reported in both modes.
        if (vanilla)
        {
            if (usage == 27) logger.LogInfo("Missing Marble combined usage validation: 27/27 PASS");
            else logger.LogError($"Missing Marble combined usage validation: {usage}/27; DO NOT LOAD EXISTING WORLDS.");
        }
        if (count == 27)
            logger.LogInfo("Missing Marble registration readiness: 27/27 submitted prefabs available; verify world registration in disposable world.");
        else logger.LogError($"Missing Marble registration readiness: {count}/27; DO NOT LOAD EXISTING WORLDS.");
    }
}
