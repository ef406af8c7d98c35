// Stand-in for the game's own content: the vanilla prefabs that the plugin clones and refers to,
// made in code (placeholder boxes and blank icons, no art), the Hammer with its piece table, and
// the English localization table.
using System;
using UnityEngine;

/// <summary>
/// Load builds every object through Prefab, which adds it to ZNetScene.instance.m_prefabs, so the
/// ZNetScene object is made first and the hammer's table is filled only after the eight pieces it
/// looks up by name exist. Buildable gives a prefab a Piece, a blank 64-pixel icon and a 2 m box,
/// and Box and Child hang named parts under a parent in local space. Each black marble block gets
/// one inactive child tagged "snappoint" for every three floats of its entry, named in order from
/// its marker list. Stair corners also get a 2 by 1 by 2 placement box on the non-solid layer, and
/// the two 4-long creep blocks get a child turned 90 degrees.
/// </summary>
public static class VanillaContent
{
    private const int PieceLayer = 10, StaticSolidLayer = 15, PieceNonSolidLayer = 16;

    /// <summary>
    /// Unity's duplicate names: "_snappoint", "_snappoint (1)", and so on.
    /// </summary>
    private static string U(params int[] numbers) => string.Join("|", Array.ConvertAll(numbers, n => n == 0 ? "_snappoint" : $"_snappoint ({n})"));

    /// <summary>
    /// The 24 black marble sources and their authored snap markers, in child order: names split
    /// by '|', then x, y, z of each marker.
    /// </summary>
    private static readonly (string Name, string Markers, float[] At)[] Blocks =
    {
        ("blackmarble_2x2x1", "$hud_snappoint_top 1|$hud_snappoint_top 2|$hud_snappoint_bottom 1|$hud_snappoint_bottom 2|$hud_snappoint_top 3|$hud_snappoint_top 4|$hud_snappoint_bottom 3|$hud_snappoint_bottom 4",
            new[] { 1, 1, .5f, 1, 1, -.5f, 1, -1, .5f, 1, -1, -.5f, -1, 1, .5f, -1, 1, -.5f, -1, -1, .5f, -1, -1, -.5f }),
        ("blackmarble_2x2_enforced", U(0, 1, 2, 3, 4, 5, 6, 7), new float[] { 1, 1, 1, 1, 1, -1, 1, -1, 1, 1, -1, -1, -1, 1, 1, -1, 1, -1, -1, -1, 1, -1, -1, -1 }),
        ("blackmarble_base_2", "$hud_snappoint_top $hud_snappoint_edge 1|$hud_snappoint_top $hud_snappoint_edge 2|$hud_snappoint_bottom $hud_snappoint_edge 1|$hud_snappoint_bottom $hud_snappoint_edge 2|$hud_snappoint_top $hud_snappoint_inner 1|$hud_snappoint_top $hud_snappoint_inner 2|$hud_snappoint_bottom $hud_snappoint_inner 1|$hud_snappoint_bottom $hud_snappoint_inner 2",
            new float[] { 0, 1, 1, 0, 1, -1, 1, -1, 1, 1, -1, -1, -1, 1, 1, -1, 1, -1, -1, -1, 1, -1, -1, -1 }),
        ("blackmarble_column_3", "", new float[0]),
        ("blackmarble_floor_large", U(3, 4, 5, 6, 7, 8, 9, 10), new float[] { 4, 1, 4, 4, -1, 4, 4, 1, -4, 4, -1, -4, -4, 1, 4, -4, -1, 4, -4, 1, -4, -4, -1, -4 }),
        ("blackmarble_out_2", "$hud_snappoint_top $hud_snappoint_edge 1|$hud_snappoint_top $hud_snappoint_edge 2|$hud_snappoint_bottom $hud_snappoint_edge 1|$hud_snappoint_bottom $hud_snappoint_edge 1|$hud_snappoint_top $hud_snappoint_inner 1|$hud_snappoint_top $hud_snappoint_inner 2|$hud_snappoint_bottom $hud_snappoint_inner 1|$hud_snappoint_bottom $hud_snappoint_inner 2",
            new float[] { 1, 1, 1, 1, 1, -1, 0, -1, 1, 0, -1, -1, -1, 1, 1, -1, 1, -1, -1, -1, 1, -1, -1, -1 }),
        ("blackmarble_slope_1x2", U(1, 2, 3, 4, 5, 6), new[] { .5f, -1, -.5f, -.5f, -1, -.5f, .5f, -1, .5f, -.5f, -1, .5f, .5f, 1, .5f, -.5f, 1, .5f }),
        ("blackmarble_slope_inverted_1x2", U(1, 2, 3, 4, 5, 6), new[] { .5f, -1, -.5f, -.5f, -1, -.5f, .5f, 1, -.5f, -.5f, 1, -.5f, .5f, 1, .5f, -.5f, 1, .5f }),
        ("blackmarble_stair_corner", U(4, 5, 3, 6, 7, 8), new float[] { -1, 1, -1, 1, 1, -1, -1, 0, 1, 1, 0, 1, -1, 0, -1, 1, 0, -1 }),
        ("blackmarble_stair_corner_left", U(4, 5, 3, 6, 7, 8), new float[] { -1, 1, -1, 1, 1, -1, -1, 0, 1, 1, 0, 1, -1, 0, -1, 1, 0, -1 }),
        ("blackmarble_tile_floor_1x1", U(0, 1, 2, 3), new[] { .5f, 0, .5f, .5f, 0, -.5f, -.5f, 0, .5f, -.5f, 0, -.5f }),
        ("blackmarble_tile_floor_2x2", U(0, 1, 2, 3), new float[] { 1, 0, 1, 1, 0, -1, -1, 0, 1, -1, 0, -1 }),
        ("blackmarble_tile_wall_1x1", U(0, 1, 2, 3, 4, 5, 6, 7), new[] { .5f, 0, 0, .5f, 1, 0, -.5f, 0, 0, -.5f, 1, 0, .5f, 0, -.2f, .5f, 1, -.2f, -.5f, 0, -.2f, -.5f, 1, -.2f }),
        ("blackmarble_tile_wall_2x2", U(0, 1, 2, 3, 4, 5, 6, 7), new[] { 1, 0, 0, 1, 2, 0, -1, 0, 0, -1, 2, 0, 1, 0, -.2f, 1, 2, -.2f, -1, 0, -.2f, -1, 2, -.2f }),
        ("blackmarble_tile_wall_2x4", U(0, 1, 2, 3, 4, 5, 6, 7), new[] { 1, 0, 0, 1, 4, 0, -1, 0, 0, -1, 4, 0, 1, 0, -.2f, 1, 4, -.2f, -1, 0, -.2f, -1, 4, -.2f }),
        ("blackmarble_creep_4x1x1", "", new float[0]),
        ("blackmarble_creep_4x2x1", "", new float[0]),
        ("blackmarble_creep_slope_inverted_1x1x2", "", new float[0]),
        ("blackmarble_creep_slope_inverted_2x2x1", "", new float[0]),
        ("blackmarble_creep_stair", "", new float[0]),
        ("blackmarble_head01", U(0, 1, 2, 3, 4, 5, 6, 7), new[] { .5f, .5f, .5f, .5f, .5f, -.5f, .5f, -.5f, .5f, .5f, -.5f, -.5f, -.5f, .5f, .5f, -.5f, .5f, -.5f, -.5f, -.5f, .5f, -.5f, -.5f, -.5f }),
        ("blackmarble_head02", U(7, 6, 5, 4, 3, 2, 1, 0), new[] { -.5f, -.5f, -.5f, -.5f, -.5f, .5f, -.5f, .5f, -.5f, -.5f, .5f, .5f, .5f, -.5f, -.5f, .5f, -.5f, .5f, .5f, .5f, -.5f, .5f, .5f, .5f }),
        ("blackmarble_head_big01", "", new float[0]),
        ("blackmarble_head_big02", "", new float[0])
    };

    /// <summary>
    /// Creates the content once; every prefab is listed in ZNetScene.instance.
    /// </summary>
    public static void Load()
    {
        new GameObject("_NetScene").AddComponent<ZNetScene>();
        foreach ((string name, string markers, float[] at) in Blocks)
        {
            GameObject block = Buildable(name, Piece.PieceCategory.BuildingStonecutter).gameObject;
            if (name == "blackmarble_creep_4x1x1" || name == "blackmarble_creep_4x2x1")
            {
                GameObject turned = Child(block, "new", PieceLayer);
                turned.AddComponent<RandomPieceRotation>();
                turned.transform.localRotation = Quaternion.Euler(0, 90, 0);
            }
            if (name.StartsWith("blackmarble_stair_corner")) Box(block, "placement", PieceNonSolidLayer, new Vector3(0, .5f, 0), new Vector3(2, 1, 2));
            string[] names = markers.Split('|');
            for (int i = 0; i < at.Length / 3; i++)
            {
                GameObject marker = Child(block, names[i], PieceLayer);
                marker.SetActive(false);
                marker.tag = "snappoint";
                marker.transform.localPosition = new Vector3(at[3 * i], at[3 * i + 1], at[3 * i + 2]);
            }
        }

        GameObject post = Prefab("blackmarble_post01", StaticSolidLayer, typeof(ZNetView), typeof(Destructible), typeof(StaticPhysics), typeof(DropOnDestroyed), typeof(SimpleMeshCombine));
        Box(post, "collider", StaticSolidLayer, new Vector3(0, 1.125f, 0), new Vector3(.5f, 4.25f, .5f));
        foreach ((string name, float size) in new[] { ("dverger_demister", .5f), ("dverger_demister_large", 1f) })
        {
            GameObject light = Prefab(name, StaticSolidLayer, typeof(WearNTear), typeof(ZNetView), typeof(Destructible), typeof(DropOnDestroyed));
            Box(light, "New", StaticSolidLayer, Vector3.zero, Vector3.one * size);
            if (name == "dverger_demister") Child(Child(light, "_enabled", StaticSolidLayer), "demister_ball (1)", StaticSolidLayer);
        }

        Buildable("blackmarble_1x1", Piece.PieceCategory.BuildingStonecutter);
        Buildable("blackmarble_stair", Piece.PieceCategory.BuildingStonecutter).m_usage = (Piece.UsageTagFlags)131076;
        Buildable("stone_wall_1x1", Piece.PieceCategory.BuildingStonecutter);
        Buildable("stone_floor_2x2", Piece.PieceCategory.BuildingStonecutter);
        Buildable("piece_banner01", Piece.PieceCategory.Furniture);
        Buildable("piece_groundtorch_mist", Piece.PieceCategory.Furniture);
        Buildable("piece_wisplure", Piece.PieceCategory.Misc);
        Buildable("piece_stonecutter", Piece.PieceCategory.Crafting).gameObject.AddComponent<CraftingStation>();
        foreach (string item in new[] { "BlackMarble", "Copper", "Wisp" }) Prefab(item, 0, typeof(ItemDrop));

        var hammerTable = Prefab("_HammerPieceTable", 0, typeof(PieceTable)).GetComponent<PieceTable>();
        foreach (string piece in new[] { "piece_stonecutter", "stone_wall_1x1", "stone_floor_2x2", "blackmarble_1x1", "blackmarble_stair", "piece_banner01", "piece_groundtorch_mist", "piece_wisplure" })
            hammerTable.m_pieces.Add(ZNetScene.instance.m_prefabs.Find(p => p.name == piece));
        Prefab("Hammer", 0, typeof(ItemDrop)).GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = hammerTable;

        foreach ((string key, string text) in new[] { ("hud_snappoint_top", "Top"), ("hud_snappoint_bottom", "Bottom"), ("hud_snappoint_edge", "Edge"),
            ("hud_snappoint_inner", "Inner"), ("hud_snappoint_center", "Center"), ("hud_snappoint_corner", "Corner"), ("msg_snapping", "Snapping to") })
            Localization.instance.AddWord(key, text);
    }

    private static GameObject Prefab(string name, int layer, params Type[] components)
    {
        var prefab = new GameObject(name) { layer = layer };
        foreach (Type type in components) prefab.AddComponent(type);
        ZNetScene.instance.m_prefabs.Add(prefab);
        return prefab;
    }

    /// <summary>
    /// A placeable piece with its own blank icon and a 2 m collider box.
    /// </summary>
    private static Piece Buildable(string name, Piece.PieceCategory category)
    {
        GameObject prefab = Prefab(name, PieceLayer, typeof(WearNTear), typeof(ZNetView));
        var piece = prefab.AddComponent<Piece>();
        piece.m_name = name;
        piece.m_category = category;
        piece.m_icon = Sprite.Create(new Texture2D(64, 64, TextureFormat.RGBA32, false) { name = name + "_icon" }, new Rect(0, 0, 64, 64), new Vector2(.5f, .5f));
        piece.m_icon.name = name + "_icon";
        Box(prefab, "collider", PieceLayer, Vector3.zero, Vector3.one * 2);
        return piece;
    }

    private static GameObject Child(GameObject parent, string name, int layer)
    {
        var child = new GameObject(name) { layer = layer };
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// A child with a box collider and a placeholder mesh of the same box.
    /// </summary>
    private static void Box(GameObject parent, string name, int layer, Vector3 center, Vector3 size)
    {
        GameObject child = Child(parent, name, layer);
        BoxCollider box = child.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        child.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = parent.name + "_" + name, bounds = new Bounds(center, size) };
        child.AddComponent<Renderer>();
    }
}
