/*
 * Writes a text report on the hammer icons of the custom pieces listed in SnapDiagnostics.Targets.
 * For each target it describes the native source's sprite and the custom sprite. It then notes
 * whether the custom sprite is the same object as the native, block or wisp-lure reference icon.
 * Sprites are grouped by instance id to list icons shared by several pieces, and a summary of
 * counts ends the report. The file at the given path is overwritten.
 */
using BepInEx.Logging;
using Jotunn.Managers;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace MissingMarble;

internal static class IconAudit
{
    private static Sprite? Icon(string id)
    {
        GameObject prefab = PrefabManager.Instance.GetPrefab(id);
        Piece? piece = prefab ? prefab.GetComponent<Piece>() : null;
        return piece ? piece.m_icon : null;
    }

    /// <summary>
    /// Returns "NONE" for a missing sprite. A sprite without a texture reports zero for its texture
    /// id and size.
    /// </summary>
    private static string Describe(Sprite? sprite)
    {
        if (!sprite) return "NONE";
        Texture2D texture = sprite.texture;
        Rect rect = sprite.rect;
        return $"sprite={sprite.name}; spriteId={sprite.GetInstanceID()}; rect={rect}; " +
               $"texture={(texture ? texture.name : "NONE")}; textureId={(texture ? texture.GetInstanceID() : 0)}; " +
               $"textureSize={(texture ? texture.width : 0)}x{(texture ? texture.height : 0)}";
    }

    internal static void Run(string path)
    {
        var text = new StringBuilder("Missing Marble 0.6.0 icon audit\n");
        var spriteGroups = new Dictionary<int, List<string>>();
        int found = 0, withIcon = 0, errors = 0;
        Sprite? blockIcon = Icon("blackmarble_2x2x1");
        Sprite? lureIcon = Icon("piece_wisplure");
        text.AppendLine("Block reference: " + Describe(blockIcon));
        text.AppendLine("Wisp lure reference: " + Describe(lureIcon));
        // Errors are caught per target, so one failing entry is recorded as AUDIT ERROR and the
        // audit continues.
        foreach ((string Source, string Custom) in SnapDiagnostics.Targets)
        {
            text.AppendLine("\n-- " + Custom + " --");
            try
            {
                GameObject customPrefab = PrefabManager.Instance.GetPrefab(Custom);
                Piece? customPiece = customPrefab ? customPrefab.GetComponent<Piece>() : null;
                if (customPiece) found++;
                Sprite? customIcon = customPiece ? customPiece.m_icon : null;
                Sprite? native = Icon(Source);
                text.AppendLine("Source: " + Source + "; display=" + (customPiece ? customPiece.m_name : "MISSING"));
                text.AppendLine("Native: " + Describe(native));
                text.AppendLine("Custom: " + Describe(customIcon));
                // Targets without a custom icon are counted in pieces but skipped for the
                // comparisons and grouping.
                if (!customIcon) continue;
                withIcon++;
                // These are object identity comparisons: a missing reference sprite yields False
                // rather than matching a missing custom icon.
                text.AppendLine("Same native sprite: " + (native && customIcon == native));
                text.AppendLine("Same block sprite: " + (blockIcon && customIcon == blockIcon));
                text.AppendLine("Same wisp lure sprite: " + (lureIcon && customIcon == lureIcon));
                int id = customIcon.GetInstanceID();
                // Creates the list the first time an instance id is seen. The number of keys
                // becomes distinctSprites in the summary.
                if (!spriteGroups.TryGetValue(id, out List<string>? names)) spriteGroups[id] = names = new List<string>();
                names.Add(Custom);
            }
            catch (System.Exception e) { errors++; text.AppendLine("AUDIT ERROR: " + e); }
        }
        text.AppendLine("\nShared sprite objects:");
        // Only groups with two or more pieces are listed, so a sprite used by one piece does not
        // appear here.
        foreach (KeyValuePair<int, List<string>> group in spriteGroups)
            if (group.Value.Count > 1) text.AppendLine(group.Key + ": " + string.Join(", ", group.Value));
        text.AppendLine($"Summary: targets={SnapDiagnostics.Targets.Length}; pieces={found}; icons={withIcon}; distinctSprites={spriteGroups.Count}; errors={errors}");
        System.IO.File.WriteAllText(path, text.ToString());
    }
}
