using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The plugin latches its setup in static state, so the rule tests share one process and its content.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MissingMarble.Tests;

/// <summary>
/// One run of the game start, as its own process on a new game folder holding the plugin.
/// </summary>
internal sealed class GameRun
{
    internal static readonly Lazy<GameRun> Defaults = new(() => new GameRun(null));
    internal static readonly Lazy<GameRun> Reports = new(() => new GameRun("[Diagnostics]\nExportStartupReports = true\n"));
    internal static readonly Lazy<GameRun> German = new(() => new GameRun(null, "de_DE.UTF-8"));
    internal readonly string Folder = Path.Combine(Path.GetTempPath(), "MissingMarbleGame-" + Guid.NewGuid().ToString("N"));
    internal readonly string Output, Log;

    internal GameRun(string config, string locale = null)
    {
        Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "plugins"));
        Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "config"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "MissingMarble.dll"), Path.Combine(Folder, "BepInEx", "plugins", "MissingMarble.dll"));
        if (config != null) File.WriteAllText(Path.Combine(Folder, "BepInEx", "config", "com.missingmarble.discovery.cfg"), config);
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        if (locale != null) start.Environment["LC_ALL"] = locale;
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Game.dll"));
        start.ArgumentList.Add(Folder);
        using Process game = Process.Start(start)!;
        Output = game.StandardOutput.ReadToEnd();
        game.WaitForExit();
        Assert.Equal(0, game.ExitCode);
        Log = Read("LogOutput.log");
    }

    /// <summary>
    /// A file under the game folder's BepInEx folder.
    /// </summary>
    internal string Read(string name) => File.ReadAllText(Path.Combine(Folder, "BepInEx", name));
}

/// <summary>
/// The game's vanilla content, loaded once into this test process.
/// </summary>
internal static class Vanilla
{
    private static readonly Lazy<bool> loaded = new(() => { VanillaContent.Load(); return true; });
    internal static void Ensure() => _ = loaded.Value;
}
