/*
 * BepInEx entry point that binds three config settings and defers all piece work until Jotunn
 * reports vanilla prefabs as available, since every piece is built from those prefabs. Initialize
 * unsubscribes itself and sets the hammer category mode before any piece asks for a category. It
 * then runs piece registration, post conversion, demister conversion, the category report, snap
 * naming and production icons in that order. Optional text reports are written to the BepInEx
 * config folder only when ExportStartupReports is on.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using Jotunn.Managers;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace MissingMarble;

[BepInPlugin("com.missingmarble.discovery", "Missing Marble", "0.6.0")]
[BepInDependency(Jotunn.Main.ModGuid)]
public sealed class Plugin : BaseUnityPlugin {
    private ConfigEntry<bool> exportDiagnostics;
    private ConfigEntry<HammerCategoryMode> hammerMode;
    private ConfigEntry<bool> forceFallback;
    private void Awake() {
        // Both category settings are read once in Initialize, so changes need a restart, as their
        // descriptions say.
        hammerMode=Config.Bind("Building","HammerCategoryMode",HammerCategoryMode.Vanilla,"Vanilla integrates pieces into native categories; Dedicated keeps Missing Marble separate. Restart required.");
        forceFallback=Config.Bind("Diagnostics","ForceCategoryFallback",false,"Test dedicated fallback in Vanilla mode. Restart required.");
        exportDiagnostics=Config.Bind("Diagnostics","ExportStartupReports",false,"Export read-only icon, snap and localization reports at startup for verification.");
        PrefabManager.OnVanillaPrefabsAvailable += Initialize;
        Logger.LogInfo("Missing Marble 0.6.0 ready.");
    }
    private void OnDestroy()=>PrefabManager.OnVanillaPrefabsAvailable -= Initialize;
    private void Initialize() {
        // Unsubscribing first means a later raise of the event does not run registration a second
        // time.
        PrefabManager.OnVanillaPrefabsAvailable -= Initialize;
        // Must precede registration, because both registrars call HammerCategories.For while
        // building each PieceConfig.
        HammerCategories.Initialize(hammerMode.Value,forceFallback.Value,Logger);
        try {PieceRegistrar.Register(Logger);} catch(Exception e){Logger.LogError($"Missing Marble piece registration failed: {e}");}
        try {PostConverter.Register(Logger);Logger.LogInfo("Missing Marble: submitted converted post to Jotunn.");} catch(Exception e){Logger.LogError($"Missing Marble post conversion failed: {e}");}
        // Icons are assigned only after every registrar has run, because ProductionIcons looks up
        // each piece prefab by ID and fails if any is absent. The logged 22 is its 7 Accepted plus
        // 15 Remaining IDs, and 5 is its Retained list. Each export writes one text file under
        // Paths.ConfigPath, in its own try so one failed report does not stop the others.
        DemisterConverter.RegisterAll(Logger); HammerCategories.Report(Logger); try { SnapPointNaming.Apply(Logger); } catch(Exception e){ Logger.LogError("Missing Marble naming standardization aborted: " + e); } try { ProductionIcons.Apply(); Logger.LogInfo("Missing Marble production icons: assigned=22; retained=5"); } catch(Exception e){ Logger.LogError("Missing Marble production icon assignment failed: " + e); } if(!exportDiagnostics.Value) return; try { string iconAuditPath = Path.Combine(Paths.ConfigPath,"MissingMarble_IconAudit.txt"); IconAudit.Run(iconAuditPath); Logger.LogInfo("Missing Marble: post-assignment icon audit exported to " + iconAuditPath); } catch(Exception e){ Logger.LogError("Missing Marble icon audit failed: " + e); } try { string localizationPath = Path.Combine(Paths.ConfigPath,"MissingMarble_LocalizationDiagnostics.txt"); LocalizationDiagnostics.Run(localizationPath); Logger.LogInfo("Missing Marble: localization diagnostics exported to " + localizationPath); } catch(Exception e){ Logger.LogError("Missing Marble localization diagnostics failed: " + e); } try { string snapPath = Path.Combine(Paths.ConfigPath,"MissingMarble_SnapDiagnostics.txt"); SnapDiagnostics.Run(snapPath); Logger.LogInfo("Missing Marble: snap diagnostics exported to " + snapPath); } catch(Exception e){ Logger.LogError("Missing Marble snap diagnostics failed: " + e); }
    }
}
