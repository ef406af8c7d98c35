/*
 * Registers a fixed list of black marble hammer pieces with Jotunn by cloning existing game
 * prefabs under new IDs, names and material costs. For each definition it checks the source prefab
 * and builds a stonecutter PieceConfig. It then clones the prefab through CustomPiece and runs the
 * clone through snap-point, corner-stair, creeping-rotation and category-usage adjustments before
 * submitting it to PieceManager. A failure in one definition is logged and skipped so the
 * remaining pieces still register. A static flag turns every call after the first into a no-op.
 */
using BepInEx.Logging;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace MissingMarble;

internal static class PieceRegistrar {
    /// <summary>
    /// Each tuple is source prefab name, new prefab ID, display name, BlackMarble cost and Copper
    /// cost; a copper value of 0 adds no Copper requirement. The 24 entries are the denominator of
    /// the final summary log.
    /// </summary>
    private static readonly (string source, string id, string name, int marble, int copper)[] Definitions = new[] {
        ("blackmarble_2x2x1","MM_BlackMarble_2x2x1","Black Marble Block 2x2x1",6,0),
        ("blackmarble_2x2_enforced","MM_BlackMarble_2x2_enforced","Black Marble Reinforced Block 2x2",8,2),
        ("blackmarble_base_2","MM_BlackMarble_base_2","Black Marble Base II",5,0),
        ("blackmarble_column_3","MM_BlackMarble_column_3","Black Marble Column III",6,0),
        ("blackmarble_floor_large","MM_BlackMarble_floor_large","Black Marble Large Floor",8,0),
        ("blackmarble_out_2","MM_BlackMarble_out_2","Black Marble Cornice II",5,0),
        ("blackmarble_slope_1x2","MM_BlackMarble_slope_1x2","Black Marble Slope 1x2",3,0),
        ("blackmarble_slope_inverted_1x2","MM_BlackMarble_slope_inverted_1x2","Black Marble Inverted Slope 1x2",3,0),
        ("blackmarble_stair_corner","MM_BlackMarble_stair_corner","Black Marble Corner Stair Right",4,0),
        ("blackmarble_stair_corner_left","MM_BlackMarble_stair_corner_left","Black Marble Corner Stair Left",4,0),
        ("blackmarble_tile_floor_1x1","MM_BlackMarble_tile_floor_1x1","Black Marble Floor Tile 1x1",1,0),
        ("blackmarble_tile_floor_2x2","MM_BlackMarble_tile_floor_2x2","Black Marble Floor Tile 2x2",2,0),
        ("blackmarble_tile_wall_1x1","MM_BlackMarble_tile_wall_1x1","Black Marble Wall Tile 1x1",1,0),
        ("blackmarble_tile_wall_2x2","MM_BlackMarble_tile_wall_2x2","Black Marble Wall Tile 2x2",2,0),
        ("blackmarble_tile_wall_2x4","MM_BlackMarble_tile_wall_2x4","Black Marble Wall Tile 2x4",4,0),
        ("blackmarble_creep_4x1x1","MM_BlackMarble_creep_4x1x1","Black Marble Creeping Block 4x1x1",4,0),
        ("blackmarble_creep_4x2x1","MM_BlackMarble_creep_4x2x1","Black Marble Creeping Block 4x2x1",8,0),
        ("blackmarble_creep_slope_inverted_1x1x2","MM_BlackMarble_creep_slope_inverted_1x1x2","Black Marble Creeping Inverted Slope 1x1x2",3,0),
        ("blackmarble_creep_slope_inverted_2x2x1","MM_BlackMarble_creep_slope_inverted_2x2x1","Black Marble Creeping Inverted Slope 2x2x1",4,0),
        ("blackmarble_creep_stair","MM_BlackMarble_creep_stair","Black Marble Creeping Stair",4,0),
        ("blackmarble_head01","MM_BlackMarble_head01","Black Marble Head I",4,0),
        ("blackmarble_head02","MM_BlackMarble_head02","Black Marble Head II",4,0),
        ("blackmarble_head_big01","MM_BlackMarble_head_big01","Black Marble Large Head I",8,0),
        ("blackmarble_head_big02","MM_BlackMarble_head_big02","Black Marble Large Head II",8,0)};
    /// <summary>
    /// Set before the first definition is processed, so a second call returns at once even if the
    /// first call registered nothing.
    /// </summary>
    private static bool submitted;

    internal static void Register(ManualLogSource logger) {
        // count only grows after Jotunn accepts a piece, so it reports successes, not attempts.
        if (submitted) return; submitted = true; int count=0;
        foreach (var p in Definitions) try {
            var source = PrefabManager.Instance.GetPrefab(p.source);
            if (!source) throw new System.InvalidOperationException("Missing source prefab.");
            // The source must carry a Piece with an icon, a WearNTear and a ZNetView; the icon is
            // reused as the custom piece's hammer icon.
            var basePiece = source.GetComponent<Piece>(); if(!basePiece||!basePiece.m_icon||!source.GetComponent<WearNTear>()||!source.GetComponent<ZNetView>()) throw new System.InvalidOperationException("Source lacks required construction components or icon.");
            // Refuses to reuse an ID that already resolves to a prefab rather than registering a
            // second piece under it.
            if (PrefabManager.Instance.GetPrefab(p.id)) throw new System.InvalidOperationException("Custom prefab ID already exists.");
            // Only blackmarble_2x2x1 gets the solid-block description. The category comes from
            // HammerCategories.For, so it follows the mode chosen in HammerCategories.Initialize.
            var config = new PieceConfig {Name=p.name,Description=p.source=="blackmarble_2x2x1"?"A solid black marble building block.":"A black marble construction piece.",PieceTable="_HammerPieceTable",Category=HammerCategories.For(p.id),CraftingStation="piece_stonecutter",Enabled=true,Icon=basePiece.m_icon};
            // For the reinforced 2x2 entry this yields 8 BlackMarble plus 2 Copper; every other
            // entry costs BlackMarble alone.
            config.AddRequirement("BlackMarble",p.marble,true); if(p.copper>0) config.AddRequirement("Copper",p.copper,true);
            // The clone is validated before any adjustment touches it, so an invalid clone is
            // never modified or submitted.
            var custom=new CustomPiece(p.id,p.source,config); if(!custom.IsValid()) throw new System.InvalidOperationException("Custom piece validation failed.");
            SnapPointEngineering.Apply(custom.PiecePrefab,p.id,logger);
            // Both corner stairs copy m_usage from the vanilla blackmarble_stair before the stair
            // collider is applied, and the old and new values are logged. A missing reference
            // fails only this piece.
            if(p.id=="MM_BlackMarble_stair_corner" || p.id=="MM_BlackMarble_stair_corner_left"){var vanilla=PrefabManager.Instance.GetPrefab("blackmarble_stair");var vanillaPiece=vanilla?vanilla.GetComponent<Piece>():null;var customPiece=custom.PiecePrefab.GetComponent<Piece>();if(!vanillaPiece||!customPiece) throw new System.InvalidOperationException("Stair usage reference or target missing.");var before=customPiece.m_usage;customPiece.m_usage=vanillaPiece.m_usage;StairPlacementCollider.Apply(custom.PiecePrefab,logger);logger.LogInfo($"Missing Marble: {p.id} usage {before} -> {customPiece.m_usage}");}
            CreepingRotationCorrection.Apply(custom.PiecePrefab,p.id,logger);
            // Runs after the stair usage copy, so it sees the copied m_usage on the two corner
            // stairs.
            HammerCategories.ApplyUsage(custom.PiecePrefab.GetComponent<Piece>(),p.id,logger);
            // A false return is turned into an exception, which makes the catch log it and skips
            // the count increment.
            if(!PieceManager.Instance.AddPiece(custom)) throw new System.InvalidOperationException("Jotunn rejected custom piece.");
            logger.LogInfo($"Missing Marble category: {p.id}; requested={config.Category}; prefab={custom.PiecePrefab.GetComponent<Piece>().m_category}");
            count++;logger.LogInfo($"Missing Marble: submitted {p.id} to Jotunn.");
        }catch(System.Exception e){logger.LogError($"Missing Marble: failed {p.source}: {e}");}
        // With every definition accepted this logs 24/24.
        logger.LogInfo($"Missing Marble: submitted {count}/{Definitions.Length} pieces to Jotunn.");
    }
}
