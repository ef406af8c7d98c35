/*
 * Runs the current localization over snap-point label tokens and writes each input, its output and
 * a verdict to a UTF-8 file with BOM. It evaluates fixed single, compound and numbered tokens, one
 * deliberately undefined control token, and one "$msg_snapping" line for every snappoint-tagged
 * transform on the 27 target prefabs. Counters are compared against expected totals of 27 assets,
 * 208 snap points and 226 evaluations. The last figure is 18 fixed inputs plus 208.
 */
using System.Linq;
using System.Text;
using Jotunn.Managers;
using UnityEngine;

namespace MissingMarble;

internal static class LocalizationDiagnostics
{
    internal static void Run(string path)
    {
        Localization loc = Localization.instance;
        var s = new StringBuilder("Missing Marble localization diagnostics - 0.6.0\n");
        s.AppendLine("Selected language: " + loc.GetSelectedLanguage());
        int evaluations = 0;
        int unresolved = 0;

        void Evaluate(string label, string input, bool control = false)
        {
            string output = loc.Localize(input);
            // A leak is output still containing a snap or message key, either bracketed or with
            // its $ prefix, meaning the key was not translated.
            bool markerLeak = output.Contains("[hud_snappoint_") || output.Contains("[msg_snapping")
                || output.Contains("$hud_snappoint_") || output.Contains("$msg_snapping");
            evaluations++;
            if (markerLeak && !control) unresolved++;
            // The control token is expected to leak. Leaks elsewhere are UNRESOLVED, and any other
            // input containing $ is marked for review.
            s.AppendLine($"{label} | input={input} | output={output} | " +
                         (control ? markerLeak ? "EXPECTED MISSING" : "CONTROL UNEXPECTED"
                          : markerLeak ? "UNRESOLVED" : input.Contains("$") ? "TRANSLATED (review)" : "LITERAL"));
        }

        foreach (string direction in new[] { "top", "bottom", "edge", "inner", "center", "corner" })
            Evaluate("TOKEN", "$hud_snappoint_" + direction);
        foreach (string compound in new[] { "top $hud_snappoint_corner 1", "bottom $hud_snappoint_corner 2",
                                            "top $hud_snappoint_edge 3", "bottom $hud_snappoint_edge 4",
                                            "top $hud_snappoint_center", "bottom $hud_snappoint_center",
                                            "top $hud_snappoint_inner 1", "bottom $hud_snappoint_inner 2" })
            Evaluate("COMPOUND", "$hud_snappoint_" + compound);
        foreach (int number in new[] { 1, 10, 12 }) Evaluate("NUMBER", "$hud_snappoint_top " + number);
        Evaluate("MISSING CONTROL", "$hud_snappoint_missingmarble_test_invalid", control: true);

        int assets = 0;
        int snapPoints = 0;
        foreach ((string source, string custom) in SnapDiagnostics.Targets)
        {
            GameObject prefab = PrefabManager.Instance.GetPrefab(custom);
            if (!prefab) { s.AppendLine("UNAVAILABLE " + custom); continue; }
            assets++;
            // Inactive children are included, so snap points created inactive, as AddSnap does,
            // are counted.
            Transform[] snaps = prefab.GetComponentsInChildren<Transform>(true).Where(t => t.CompareTag("snappoint")).ToArray();
            s.AppendLine("ASSET " + custom + " count=" + snaps.Length);
            for (int i = 0; i < snaps.Length; i++)
            {
                Evaluate("SNAP " + i, "$msg_snapping " + snaps[i].name);
                snapPoints++;
            }
        }
        s.AppendLine("Assets found: " + assets + "/27");
        s.AppendLine("Snap points evaluated: " + snapPoints + "/208");
        // The control evaluation counts toward the total but never toward the unresolved count.
        s.AppendLine("Total evaluations: " + evaluations + "/226");
        s.AppendLine("Unexpected unresolved evaluations: " + unresolved);
        System.IO.File.WriteAllText(path, s.ToString(), new UTF8Encoding(true));
    }
}
