// Stand-in for the game's start: it does the game's part and no more. It loads the vanilla content,
// runs the BepInEx chainloader on the game folder's BepInEx/plugins, raises Jotunn's
// OnVanillaPrefabsAvailable, prints the hammer's build menu and, on exit, destroys the plugins'
// object. Usage: Game [game folder]; the default is this program's own folder.
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;

string gameFolder = Path.GetFullPath(args.Length > 0 ? args[0] : AppContext.BaseDirectory);
Chainloader.Initialize(gameFolder);
VanillaContent.Load();
Chainloader.Start();
PrefabManager.InvokeOnVanillaPrefabsAvailable();

PieceTable table = ZNetScene.instance.m_prefabs.Find(p => p.name == "Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
Console.WriteLine($"Hammer build menu ({table.m_pieces.Count} pieces):");
foreach (GameObject prefab in table.m_pieces)
{
    Piece piece = prefab.GetComponent<Piece>();
    string requirements = string.Join(", ", piece.m_resources.Select(r => $"{(r.m_resItem ? r.m_resItem.name : "MISSING")} x{r.m_amount}{(r.m_recover ? " (recover)" : "")}"));
    int snaps = prefab.GetComponentsInChildren<Transform>(true).Count(t => t.CompareTag("snappoint"));
    Console.WriteLine($"  {prefab.name} | {piece.m_name} | category={piece.m_category} | usage={piece.m_usage} | station={(piece.m_craftingStation ? piece.m_craftingStation.name : "none")} | requirements={(requirements.Length > 0 ? requirements : "none")} | icon={(piece.m_icon ? piece.m_icon.name : "none")} | snaps={snaps}");
}

UnityEngine.Object.DestroyImmediate(Chainloader.ManagerObject);
