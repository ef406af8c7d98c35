/*
 * Builds a buildable black marble post from a copy of the blackmarble_post01 prefab. It strips the
 * copy's destruction and physics components and adds Piece and WearNTear components whose settings
 * come from the blackmarble_2x2x1 block. It then adds snap points and submits the result to Jotunn
 * under MM_BlackMarble_post01. The copy lives under an inactive staging object kept across scene
 * loads; any failure destroys that staging object with the copy and rethrows for Plugin to log.
 */
using BepInEx.Logging;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace MissingMarble;

internal static class PostConverter {
    internal const string Id="MM_BlackMarble_post01";
    internal static void Register(ManualLogSource logger){
        var source=PrefabManager.Instance.GetPrefab("blackmarble_post01");var reference=PrefabManager.Instance.GetPrefab("blackmarble_2x2x1");
        if(!source||!reference||PrefabManager.Instance.GetPrefab(Id)) throw new System.InvalidOperationException("Post source/reference missing or ID already exists.");
        // Icon, effects and damage settings come from the reference block; the source itself only
        // has to carry a ZNetView.
        var piece=reference.GetComponent<Piece>();var wear=reference.GetComponent<WearNTear>();if(!piece||!piece.m_icon||!wear||!source.GetComponent<ZNetView>()) throw new System.InvalidOperationException("Required reference components missing.");
        // Instantiating under an inactive parent keeps the copy inactive in the hierarchy, so its
        // components do not wake or run while it is edited.
        var staging=new GameObject("MissingMarble_PostStaging");staging.SetActive(false);Object.DontDestroyOnLoad(staging);GameObject prefab=null;
        // The passed true also reaches inactive children. DestroyImmediate removes the components
        // at once, before the new Piece and WearNTear are added and validated.
        try{prefab=Object.Instantiate(source,staging.transform,false);prefab.name=Id;foreach(var d in prefab.GetComponentsInChildren<Destructible>(true))Object.DestroyImmediate(d);foreach(var s in prefab.GetComponentsInChildren<StaticPhysics>(true))Object.DestroyImmediate(s);foreach(var d in prefab.GetComponentsInChildren<DropOnDestroyed>(true))Object.DestroyImmediate(d);foreach(var c in prefab.GetComponentsInChildren<Component>(true))if(c!=null&&c.GetType().Name=="SimpleMeshCombine")Object.DestroyImmediate(c);
        // Every collider and the root take the reference block's layer. A snap point 3.25 units
        // above the root marks the top, and the foundation points added here are counted for the
        // final log.
        prefab.transform.localPosition=Vector3.zero;foreach(var c in prefab.GetComponentsInChildren<Collider>(true))c.gameObject.layer=reference.layer;prefab.layer=reference.layer;DemisterConverter.AddSnap(prefab.transform,new Vector3(0f,3.25f,0f));int count=SnapPointEngineering.AddPostFoundation(prefab);
        // Health is fixed at 2000 instead of copied, fragment creation is turned off, and the
        // other wear settings mirror the reference block.
        var p=prefab.AddComponent<Piece>();p.m_icon=piece.m_icon;p.m_canRotate=true;p.m_canBeRemoved=true;p.m_placeEffect=piece.m_placeEffect;var w=prefab.AddComponent<WearNTear>();w.m_materialType=wear.m_materialType;w.m_health=2000f;w.m_damages=wear.m_damages;w.m_supports=wear.m_supports;w.m_noSupportWear=wear.m_noSupportWear;w.m_noRoofWear=wear.m_noRoofWear;w.m_staticPosition=wear.m_staticPosition;w.m_burnable=wear.m_burnable;w.m_ashDamageResist=wear.m_ashDamageResist;w.m_destroyedEffect=wear.m_destroyedEffect;w.m_hitEffect=wear.m_hitEffect;w.m_autoCreateFragments=false;
        // The post costs 4 BlackMarble at the stonecutter; the last log reports how many
        // foundation snap points were added.
        var config=new PieceConfig {Name="Black Marble Post",Description="A decorative black marble post.",PieceTable="_HammerPieceTable",Category=HammerCategories.For(Id),CraftingStation="piece_stonecutter",Enabled=true,Icon=piece.m_icon};config.AddRequirement("BlackMarble",4,true);var custom=new CustomPiece(prefab,false,config);if(!custom.IsValid()) throw new System.InvalidOperationException("Converted post validation failed.");HammerCategories.ApplyUsage(custom.PiecePrefab.GetComponent<Piece>(),Id,logger);if(!PieceManager.Instance.AddPiece(custom))throw new System.InvalidOperationException("Jotunn rejected custom piece.");logger.LogInfo($"Missing Marble category: {Id}; requested={config.Category}; prefab={custom.PiecePrefab.GetComponent<Piece>().m_category}");logger.LogInfo($"Missing Marble: snap engineering {Id}: added {count} foundation points.");}
        catch{Object.DestroyImmediate(staging);throw;}
    }
}
