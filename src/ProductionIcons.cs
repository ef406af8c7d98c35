/*
 * Replaces the hammer icons of 22 registered pieces with 64x64 PNGs embedded in the assembly,
 * while five tile pieces keep their existing icons. It first requires the embedded
 * MissingMarble.Icons. resources to match the expected names exactly. It then builds every texture
 * and sprite before changing any icon, assigns them, and checks every piece afterwards, including
 * the retained ones. Any failure restores all recorded icons, destroys the textures and sprites it
 * created and rethrows, so either all icons change or none do.
 */
using BepInEx.Logging;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Jotunn.Managers;
using UnityEngine;

namespace MissingMarble;

internal static class ProductionIcons {
    /// <summary>
    /// Remaining (15) and Accepted (7) together give the 22 IDs that need an embedded PNG; Retained
    /// (5) must still resolve to a piece with an icon.
    /// </summary>
    internal static readonly string[] Remaining=new[]{"MM_BlackMarble_2x2_enforced","MM_BlackMarble_base_2","MM_BlackMarble_floor_large","MM_BlackMarble_out_2","MM_BlackMarble_slope_1x2","MM_BlackMarble_slope_inverted_1x2","MM_BlackMarble_stair_corner_left","MM_BlackMarble_creep_4x1x1","MM_BlackMarble_creep_4x2x1","MM_BlackMarble_creep_slope_inverted_1x1x2","MM_BlackMarble_creep_slope_inverted_2x2x1","MM_BlackMarble_creep_stair","MM_BlackMarble_head01","MM_BlackMarble_head02","MM_BlackMarble_head_big02"};
    internal static readonly string[] Accepted=new[]{"MM_BlackMarble_2x2x1","MM_BlackMarble_column_3","MM_BlackMarble_stair_corner","MM_BlackMarble_head_big01","MM_BlackMarble_post01","MM_Dvergr_WispLight","MM_Dvergr_WispLight_Large"};
    internal static readonly string[] Retained=new[]{"MM_BlackMarble_tile_floor_1x1","MM_BlackMarble_tile_floor_2x2","MM_BlackMarble_tile_wall_1x1","MM_BlackMarble_tile_wall_2x2","MM_BlackMarble_tile_wall_2x4"};

    internal static void Apply(){
        var ids=Accepted.Concat(Remaining).ToArray();var asm=typeof(ProductionIcons).Assembly;var names=asm.GetManifestResourceNames();
        var expected=ids.Select(id=>"MissingMarble.Icons."+id+".png").ToArray();
        // Both name lists are sorted ordinally before comparison, so order does not matter but one
        // extra or missing resource aborts before any piece is touched.
        if(!names.Where(n=>n.StartsWith("MissingMarble.Icons.",StringComparison.Ordinal)).OrderBy(n=>n,StringComparer.Ordinal).SequenceEqual(expected.OrderBy(n=>n,StringComparer.Ordinal)))throw new InvalidOperationException("Production requires exactly 22 approved resources");
        // original records every piece's icon before any change so the catch can put each one
        // back.
        var original=new Dictionary<Piece,Sprite>();var replacements=new Dictionary<Piece,Sprite>();var textures=new List<Texture2D>();var sprites=new List<Sprite>();
        try{
            foreach(var id in ids.Concat(Retained)){var prefab=PrefabManager.Instance.GetPrefab(id);var piece=prefab?prefab.GetComponent<Piece>():null;if(!piece||!piece.m_icon)throw new InvalidOperationException("Missing piece/icon: "+id);original.Add(piece,piece.m_icon);
                // The 2x2 size is only a placeholder, since LoadImage resizes the texture to the
                // PNG's own dimensions.
                if(!Retained.Contains(id)){using(var s=asm.GetManifestResourceStream("MissingMarble.Icons."+id+".png"))using(var m=new MemoryStream()){s.CopyTo(m);var tex=new Texture2D(2,2,TextureFormat.RGBA32,false);textures.Add(tex);
                    // A PNG that fails to decode or is not exactly 64x64 aborts the whole step.
                    if(!ImageConversion.LoadImage(tex,m.ToArray())||tex.width!=64||tex.height!=64)throw new InvalidOperationException("Invalid PNG: "+id);
                    tex.name=id+"_IconTexture";tex.wrapMode=TextureWrapMode.Clamp;tex.filterMode=FilterMode.Bilinear;var sprite=Sprite.Create(tex,new Rect(0,0,64,64),new Vector2(.5f,.5f));if(!sprite)throw new InvalidOperationException("Sprite creation failed: "+id);sprites.Add(sprite);sprite.name=id+"_Icon";replacements.Add(piece,sprite);}}
            }
            // Assignment happens only after all 22 sprites exist, so a load failure never leaves
            // some icons replaced.
            foreach(var item in replacements)item.Key.m_icon=item.Value;
            // Replaced pieces must show their new sprite and retained pieces their recorded
            // original; any mismatch triggers the rollback.
            foreach(var item in original){var expectedSprite=replacements.TryGetValue(item.Key,out var sprite)?sprite:item.Value;if(item.Key.m_icon!=expectedSprite)throw new InvalidOperationException("Assignment verification failed");}
        }catch{foreach(var item in original)if(item.Key)item.Key.m_icon=item.Value;foreach(var sprite in sprites)if(sprite)UnityEngine.Object.DestroyImmediate(sprite);foreach(var tex in textures)if(tex)UnityEngine.Object.DestroyImmediate(tex);throw;}
    }
}
