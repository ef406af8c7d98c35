/*
 * Checks each registration rule on small prefabs built here, which start inactive on layer 10, and
 * checks the hammer categories on the stub game content. Every helper under test either changes
 * the prefab in one expected way or throws InvalidOperationException, and several cases confirm
 * that a throw left the prefab as it was. Snap points are counted as transforms tagged snappoint,
 * with inactive objects included in the search.
 */
using System;
using System.Linq;
using BepInEx.Logging;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace MissingMarble.Tests;

/// <summary>
/// The rules the registration jobs rest on, run on prefabs built here or on the game's content.
/// </summary>
public class RuleTests
{
    private static readonly ManualLogSource Log = new("Tests");

    /// <summary>
    /// Starts inactive because the creeping and stair rules throw for an active prefab, as the
    /// cases below show.
    /// </summary>
    private static GameObject Inactive(string name)
    {
        var prefab = new GameObject(name) { layer = 10 };
        prefab.SetActive(false);
        return prefab;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// includeInactive must be true: the roots are inactive, and without it the search returns
    /// nothing.
    /// </summary>
    private static Vector3[] Snaps(GameObject prefab) =>
        prefab.GetComponentsInChildren<Transform>(true).Where(t => t.CompareTag("snappoint")).Select(t => t.localPosition).ToArray();

    [Theory]
    [InlineData("MM_BlackMarble_base_2", 4)]
    [InlineData("MM_BlackMarble_column_3", 18)]
    [InlineData("MM_BlackMarble_stair_corner_left", 5)]
    [InlineData("MM_BlackMarble_head_big01", 8)]
    [InlineData("MM_BlackMarble_creep_4x2x1", 12)]
    [InlineData("MM_BlackMarble_creep_slope_inverted_2x2x1", 6)]
    [InlineData("MM_BlackMarble_creep_stair", 6)]
    [InlineData("MM_BlackMarble_2x2x1", 0)]
    public void SnapEngineeringAddsEachProfilesPoints(string id, int added)
    {
        GameObject prefab = Inactive(id);
        SnapPointEngineering.Apply(prefab, id, Log);
        Assert.Equal(added, Snaps(prefab).Length);
        // Distinct compares positions exactly, so this checks that no two added points coincide.
        Assert.Equal(added, Snaps(prefab).Distinct().Count());
    }

    [Fact]
    public void SnapEngineeringSkipsOnlyPointsWithinAMillimetreAndChecksThePrefabName()
    {
        GameObject prefab = Inactive("MM_BlackMarble_base_2");
        // Base_2 alone gets 4 points. With these two authored points the total is 5, so only 3 are
        // added: the point 0.9 mm from an authored one is skipped, while the one 2 mm off skips
        // nothing.
        foreach (Vector3 at in new[] { new Vector3(0, 1, 0.0009f), new Vector3(-1, 1, 0.002f) })
        {
            GameObject existing = Child(prefab, "authored");
            existing.tag = "snappoint";
            existing.transform.localPosition = at;
        }
        SnapPointEngineering.Apply(prefab, "MM_BlackMarble_base_2", Log);
        Assert.Equal(5, Snaps(prefab).Length);
        // The id must match the prefab's name, so the same job on a "(Clone)" name throws.
        Assert.Throws<InvalidOperationException>(() => SnapPointEngineering.Apply(Inactive("MM_BlackMarble_base_2(Clone)"), "MM_BlackMarble_base_2", Log));
    }

    [Fact]
    public void PostFoundationAddsFourCornersOnceAndThrowsOnASecondCall()
    {
        GameObject post = Inactive(PostConverter.Id);
        Assert.Equal(4, SnapPointEngineering.AddPostFoundation(post));
        // A second call on the same post throws and adds nothing, so the count stays at 4.
        Assert.Throws<InvalidOperationException>(() => SnapPointEngineering.AddPostFoundation(post));
        Assert.Equal(4, Snaps(post).Length);
    }

    /// <summary>
    /// Builds the creeping shape of the stub content: a child "new" turned 90° about y, with
    /// RandomPieceRotation on that child or, when onChild is false, on the root.
    /// </summary>
    private static GameObject Creeping(bool onChild)
    {
        GameObject prefab = Inactive("MM_BlackMarble_creep_4x1x1");
        GameObject turned = Child(prefab, "new");
        turned.transform.localRotation = Quaternion.Euler(0, 90, 0);
        (onChild ? turned : prefab).AddComponent<RandomPieceRotation>();
        return prefab;
    }

    [Fact]
    public void CreepingRotationCorrectionRemovesTheRotationOrRefusesAnUnexpectedHierarchy()
    {
        GameObject prefab = Creeping(true);
        CreepingRotationCorrection.Apply(prefab, "MM_BlackMarble_creep_4x1x1", Log);
        Assert.Empty(prefab.GetComponentsInChildren<RandomPieceRotation>(true));
        // Exact equality: the child's rotation is reset to identity, not merely brought close to
        // it.
        Assert.Equal(Quaternion.identity, prefab.transform.Find("new").localRotation);

        GameObject onRoot = Creeping(false), active = Creeping(true);
        active.SetActive(true);
        foreach (GameObject unexpected in new[] { onRoot, active })
        {
            // A root-level component or an active prefab is refused with the 4x2x1 id, and the
            // component stays in place.
            Assert.Throws<InvalidOperationException>(() => CreepingRotationCorrection.Apply(unexpected, "MM_BlackMarble_creep_4x2x1", Log));
            Assert.Single(unexpected.GetComponentsInChildren<RandomPieceRotation>(true));
        }
        // The creep_stair id leaves the same root-level shape alone without throwing, so the rule
        // depends on the id.
        CreepingRotationCorrection.Apply(onRoot, "MM_BlackMarble_creep_stair", Log);
        Assert.Single(onRoot.GetComponentsInChildren<RandomPieceRotation>(true));
    }

    [Fact]
    public void StairPlacementColliderMovesEveryColliderToTheRootLayerOrThrows()
    {
        GameObject stair = Inactive("MM_BlackMarble_stair_corner");
        GameObject placement = Child(stair, "placement");
        placement.layer = 16;
        placement.AddComponent<BoxCollider>();
        StairPlacementCollider.Apply(stair, Log);
        // The placement collider moves from layer 16 to 10, the layer of the stair root.
        Assert.Equal(10, placement.layer);

        Assert.Throws<InvalidOperationException>(() => StairPlacementCollider.Apply(Inactive("MM_BlackMarble_stair_corner_left"), Log));
        stair.SetActive(true);
        placement.layer = 16;
        // An active stair is refused before anything changes, so the layer set back to 16 stays at
        // 16.
        Assert.Throws<InvalidOperationException>(() => StairPlacementCollider.Apply(stair, Log));
        Assert.Equal(16, placement.layer);
    }

    [Fact]
    public void HammerCategoriesGroupPiecesInVanillaModeAndLeaveThemInDedicatedMode()
    {
        // Vanilla mode checks the categories of native pieces, so the stub content must exist
        // first.
        Vanilla.Ensure();
        var piece = new GameObject("piece").AddComponent<Piece>();
        HammerCategories.Initialize(HammerCategoryMode.Dedicated, false, Log);
        Assert.Equal("Missing Marble", HammerCategories.For("MM_BlackMarble_head01"));
        HammerCategories.ApplyUsage(piece, "MM_BlackMarble_head01", Log);
        Assert.Equal((Piece.UsageTagFlags)0, piece.m_usage);

        HammerCategories.Initialize(HammerCategoryMode.Vanilla, false, Log);
        Assert.Equal("BuildingStonecutter", HammerCategories.For("MM_BlackMarble_2x2x1"));
        Assert.Equal("BuildingStonecutter", HammerCategories.For("MM_BlackMarble_creep_stair"));
        Assert.Equal("Furniture", HammerCategories.For("MM_BlackMarble_head01"));
        Assert.Equal("Furniture", HammerCategories.For("MM_Dvergr_WispLight_Large"));
        HammerCategories.ApplyUsage(piece, "MM_BlackMarble_head01", Log);
        Assert.Equal((Piece.UsageTagFlags)512, piece.m_usage);

        // A native reference whose category changed drops the whole mode to Dedicated.
        Piece stair = PrefabManager.Instance.GetPrefab("blackmarble_stair").GetComponent<Piece>();
        stair.m_category = Piece.PieceCategory.Furniture;
        HammerCategories.Initialize(HammerCategoryMode.Vanilla, false, Log);
        // Restoring the category after Initialize does not help: the mode is fixed during
        // Initialize, so the pieces stay under Missing Marble.
        stair.m_category = Piece.PieceCategory.BuildingStonecutter;
        Assert.Equal("Missing Marble", HammerCategories.For("MM_BlackMarble_2x2x1"));
    }
}
