/*
 * Each fact starts the game, or reuses a shared run through Defaults, German or Reports, and
 * checks three kinds of output: the Log text, the printed hammer menu in Output, and files fetched
 * with Read. MenuLine selects one piece's menu row, and Count tallies literal occurrences of a log
 * message. Only the theory builds a fresh GameRun, from a config text, so its settings never reach
 * the shared runs.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MissingMarble.Tests;

/// <summary>
/// Each job through the game start, read from its log, its printed hammer menu and its reports.
/// </summary>
public class StartTests
{
    /// <summary>
    /// Single fails the test when no row, or more than one row, starts with two spaces, the id and
    /// " |". The " |" suffix keeps MM_BlackMarble_stair_corner from also matching
    /// MM_BlackMarble_stair_corner_left. Rows can keep a trailing '\r' after the split, which is
    /// why callers TrimEnd before EndsWith.
    /// </summary>
    private static string MenuLine(GameRun run, string id) => run.Output.Split('\n').Single(l => l.StartsWith("  " + id + " |"));
    /// <summary>
    /// Escape makes '.', '/', '[' and similar characters match literally; Regex matches never
    /// overlap, so "aa" in "aaa" counts once.
    /// </summary>
    private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    [Fact]
    public void PluginLoadBindsTheDefaultSettingsAndRunsSetupOnce()
    {
        GameRun run = GameRun.Defaults.Value;
        string config = run.Read("config/com.missingmarble.discovery.cfg");
        // These three lines show the config file was written with every default, so the shared run
        // reflects an untouched install.
        Assert.Contains("HammerCategoryMode = Vanilla", config);
        Assert.Contains("ForceCategoryFallback = False", config);
        Assert.Contains("ExportStartupReports = False", config);
        Assert.Equal(1, Count(run.Log, "Missing Marble 0.6.0 ready."));
        Assert.Equal(1, Count(run.Log, "submitted 24/24 pieces to Jotunn."));
        // With ExportStartupReports False the icon audit must not exist; the Reports run is the
        // one that reads such files.
        Assert.False(File.Exists(Path.Combine(run.Folder, "BepInEx", "config", "MissingMarble_IconAudit.txt")));
    }

    [Fact]
    public void RegistrarClonesEveryPieceIntoTheHammerMenu()
    {
        GameRun run = GameRun.Defaults.Value;
        Assert.DoesNotContain("[Error", run.Log);
        // 27 menu rows against 24 registrar submissions: the post converter adds 1 and the
        // demister converter adds 2, so 24 + 1 + 2 = 27.
        Assert.Equal(27, run.Output.Split('\n').Count(l => l.StartsWith("  MM_")));
        Assert.StartsWith("  MM_BlackMarble_2x2_enforced | Black Marble Reinforced Block 2x2 | category=BuildingStonecutter | usage=92 | station=piece_stonecutter | requirements=BlackMarble x8 (recover), Copper x2 (recover) |", MenuLine(run, "MM_BlackMarble_2x2_enforced"));
    }

    [Fact]
    public void SnapEngineeringStairsAndCreepingCorrectionRunOnTheirPieces()
    {
        GameRun run = GameRun.Defaults.Value;
        // Each pair is a piece-id suffix and the exact number of snap points the log must report
        // as added to it.
        foreach ((string id, int added) in new[] { ("base_2", 4), ("column_3", 18), ("stair_corner", 5), ("stair_corner_left", 5), ("creep_4x1x1", 12), ("creep_stair", 6), ("head_big02", 8) })
            Assert.Contains($"snap engineering MM_BlackMarble_{id}: added {added} points.", run.Log);
        Assert.Contains("MM_BlackMarble_stair_corner_left placement colliders on layer 10; moved 1 collider objects.", run.Log);
        Assert.Contains("MM_BlackMarble_stair_corner usage 0 -> 131076", run.Log);
        // Exactly two pieces must log this reset, not merely at least one.
        Assert.Equal(2, Count(run.Log, "RandomPieceRotation 1 -> 0; new local rotation identity."));
        // snaps=11 ends the row, giving the final snap count on the corner stair after
        // engineering.
        Assert.EndsWith("snaps=11", MenuLine(run, "MM_BlackMarble_stair_corner").TrimEnd());
    }

    [Fact]
    public void PostConverterMakesABuildablePostWithTopAndFoundationMarkers()
    {
        GameRun run = GameRun.Defaults.Value;
        Assert.Contains("snap engineering MM_BlackMarble_post01: added 4 foundation points.", run.Log);
        Assert.Contains("submitted converted post to Jotunn.", run.Log);
        string post = MenuLine(run, "MM_BlackMarble_post01").TrimEnd();
        Assert.Contains("| Black Marble Post | category=BuildingStonecutter | usage=68 |", post);
        // The log shows 4 added foundation points, so snaps=5 leaves exactly one further point on
        // the post.
        Assert.EndsWith("snaps=5", post);
    }

    [Fact]
    public void DemisterConverterRegistersBothWispLightsOnTheirPedestals()
    {
        GameRun run = GameRun.Defaults.Value;
        Assert.Contains("submitted MM_Dvergr_WispLight to Jotunn; pedestal offset=0.250 m.", run.Log);
        Assert.Contains("submitted MM_Dvergr_WispLight_Large to Jotunn; pedestal offset=0.500 m.", run.Log);
        // The same offset in the German run shows registration does not depend on the selected
        // language.
        Assert.Contains("submitted MM_Dvergr_WispLight to Jotunn; pedestal offset=0.250 m.", GameRun.German.Value.Log);
        Assert.Contains("standard wisp effect group lowered 0.09 m; orb scale factor 0.8.", run.Log);
        Assert.Contains("requirements=BlackMarble x1 (recover), Copper x2 (recover), Wisp x1 (recover) | icon=MM_Dvergr_WispLight_Icon | snaps=1", MenuLine(run, "MM_Dvergr_WispLight"));
        // The large light ends with snaps=0, while the smaller one has snaps=1.
        Assert.EndsWith("snaps=0", MenuLine(run, "MM_Dvergr_WispLight_Large").TrimEnd());
    }

    [Fact]
    public void VanillaModeMapsGroupsToNativeCategoriesAndValidatesUsage()
    {
        GameRun run = GameRun.Defaults.Value;
        Assert.Contains("Missing Marble Hammer mode=Vanilla;", run.Log);
        Assert.Contains("Missing Marble combined usage validation: 27/27 PASS", run.Log);
        Assert.Contains("Missing Marble registration readiness: 27/27", run.Log);
        Assert.Contains("| category=Furniture | usage=512 |", MenuLine(run, "MM_BlackMarble_head01"));
    }

    [Theory]
    [InlineData("[Building]\nHammerCategoryMode = Dedicated\n", false)]
    [InlineData("[Diagnostics]\nForceCategoryFallback = true\n", true)]
    [InlineData("[Building]\nHammerCategoryMode = 7\n", true)]
    public void DedicatedModeAndItsFallbacksPutEveryPieceInOneCustomCategory(string config, bool warns)
    {
        // Rows: an explicit Dedicated mode, which must not warn; a forced fallback; and an
        // unparsable mode value of 7, which must both fall back with a warning.
        var run = new GameRun(config);
        Assert.Equal(warns, run.Log.Contains("[Warning:Missing Marble] Missing Marble category fallback=Dedicated"));
        // All 27 pieces must log the requested category name with prefab category 5.
        Assert.Equal(27, Count(run.Log, "requested=Missing Marble; prefab=5"));
        // Usage validation only appears in the Vanilla-mode run, so its absence confirms Vanilla
        // mode was not taken.
        Assert.DoesNotContain("usage validation", run.Log);
        Assert.Contains("Missing Marble registration readiness: 27/27", run.Log);
        Assert.Contains("| category=5 | usage=0 |", MenuLine(run, "MM_BlackMarble_2x2x1"));
    }

    [Fact]
    public void NamingStandardizesEveryAuthoredAndEngineeredMarker()
    {
        GameRun run = GameRun.Reports.Value;
        // The figures must add up: 144 renamed plus 64 retained gives the 208 snaps.
        Assert.Contains("naming standardized; assets=27, snaps=208, renamed=144, retained=64.", run.Log);
        Assert.Contains("SNAP 0: MM_BlackMarble_2x2_enforced/$hud_snappoint_top 1 ", run.Read("config/MissingMarble_SnapDiagnostics.txt"));
    }

    [Fact]
    public void ProductionIconsReplace22IconsAndKeepTheTileIcons()
    {
        GameRun run = GameRun.Reports.Value;
        // 22 assigned plus 5 retained covers all 27 pieces.
        Assert.Contains("Missing Marble production icons: assigned=22; retained=5", run.Log);
        Assert.Contains("| icon=MM_BlackMarble_head_big02_Icon |", MenuLine(run, "MM_BlackMarble_head_big02"));
        Assert.Contains("| icon=blackmarble_tile_wall_2x4_icon |", MenuLine(run, "MM_BlackMarble_tile_wall_2x4"));
    }

    [Fact]
    public void IconAuditReportsEveryPieceWithItsIcon()
    {
        string report = GameRun.Reports.Value.Read("config/MissingMarble_IconAudit.txt");
        Assert.Contains("Custom: sprite=MM_BlackMarble_2x2x1_Icon;", report);
        Assert.Contains("Summary: targets=27; pieces=27; icons=27; distinctSprites=27; errors=0", report);
    }

    [Fact]
    public void LocalizationDiagnosticsResolveEverySnapLabel()
    {
        string report = GameRun.Reports.Value.Read("config/MissingMarble_LocalizationDiagnostics.txt");
        Assert.Contains("Selected language: English", report);
        Assert.Contains("output=[hud_snappoint_missingmarble_test_invalid] | EXPECTED MISSING", report);
        // Removing '\r' lets the expected '\n'-joined block match a report written with Windows
        // line endings.
        Assert.Contains("Assets found: 27/27\nSnap points evaluated: 208/208\nTotal evaluations: 226/226\nUnexpected unresolved evaluations: 0", report.Replace("\r", ""));
    }

    [Fact]
    public void SnapDiagnosticsFindEveryCustomPrefabAndTheHammerReferences()
    {
        string report = GameRun.Reports.Value.Read("config/MissingMarble_SnapDiagnostics.txt");
        Assert.Contains("Custom prefab lookups found: 27/27", report);
        Assert.Contains("COLLIDER MM_Dvergr_WispLight/New BoxCollider enabled=True trigger=False active=False min=(-0.25000, 0.00000, -0.25000)", report);
        Assert.Contains("-- vanilla hammer reference: stone_wall_1x1 --", report);
        // Only some vanilla pieces are written as hammer references; the banner must be absent.
        Assert.DoesNotContain("vanilla hammer reference: piece_banner01", report);
    }
}
