/*
 * Runs the whole registration once, through a shared xUnit class fixture, on the stub game content
 * after the blackmarble_head01 source prefab has been destroyed. It then checks that the loss
 * stays local: 26 targets still register, and a moved snap point makes naming throw before any
 * point is renamed. A failed icon pass leaves each clone holding the very icon object of its
 * source.
 */
using System;
using System.Linq;
using BepInEx.Logging;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace MissingMarble.Tests;

/// <summary>
/// Registers everything in this process, as Plugin.Initialize does, with one source prefab gone.
/// </summary>
public sealed class RegistrationWithoutHead01
{
    internal readonly ManualLogSource Log = new("Tests");

    public RegistrationWithoutHead01()
    {
        Vanilla.Ensure();
        // Destroyed before PieceRegistrar.Register runs, so registration meets this source already
        // gone.
        UnityEngine.Object.DestroyImmediate(PrefabManager.Instance.GetPrefab("blackmarble_head01"));
        HammerCategories.Initialize(HammerCategoryMode.Vanilla, false, Log);
        PieceRegistrar.Register(Log);
        PostConverter.Register(Log);
        DemisterConverter.RegisterAll(Log);
    }
}

/// <summary>
/// The fixture is built once and shared by all three tests, so a test that alters a prefab must
/// undo the change, as the finally block below does.
/// </summary>
public class RegistrationTests(RegistrationWithoutHead01 registration) : IClassFixture<RegistrationWithoutHead01>
{
    private static Piece Piece(string id) => PrefabManager.Instance.GetPrefab(id).GetComponent<Piece>();

    [Fact]
    public void AMissingSourcePrefabFailsOnlyThatPiece()
    {
        string[] registered = SnapDiagnostics.Targets.Select(t => t.CustomName).Where(id => PieceManager.Instance.GetPiece(id) != null).ToArray();
        Assert.Equal(26, registered.Length);
        Assert.DoesNotContain("MM_BlackMarble_head01", registered);
    }

    [Fact]
    public void ANamingBaselineMismatchRenamesNothing()
    {
        Transform moved = PrefabManager.Instance.GetPrefab("MM_BlackMarble_slope_1x2").transform.Find("_snappoint (1)");
        moved.localPosition += new Vector3(0, 0, 0.002f);
        try
        {
            var e = Assert.Throws<InvalidOperationException>(() => SnapPointNaming.Apply(registration.Log));
            Assert.StartsWith("Naming baseline mismatch: MM_BlackMarble_slope_1x2 index 0", e.Message);
            // A different prefab still carries its old name, showing that the mismatch stopped
            // naming before anything was renamed.
            Assert.NotNull(PrefabManager.Instance.GetPrefab("MM_BlackMarble_2x2_enforced").transform.Find("_snappoint (7)"));
        }
        finally { moved.localPosition -= new Vector3(0, 0, 0.002f); }
    }

    [Fact]
    public void AFailedIconAssignmentKeepsEveryOriginalIcon()
    {
        var e = Assert.Throws<InvalidOperationException>(ProductionIcons.Apply);
        Assert.Equal("Missing piece/icon: MM_BlackMarble_head01", e.Message);
        Assert.Same(Piece("blackmarble_2x2x1").m_icon, Piece("MM_BlackMarble_2x2x1").m_icon);
        Assert.Same(Piece("blackmarble_head02").m_icon, Piece("MM_BlackMarble_head02").m_icon);
        Assert.Same(Piece("piece_wisplure").m_icon, Piece("MM_Dvergr_WispLight_Large").m_icon);
    }
}
