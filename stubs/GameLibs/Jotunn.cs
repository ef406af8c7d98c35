// Stand-in for Jotunn, the modding library the plugin builds its pieces with. It is not Jotunn: it
// holds only what the plugin calls (the mod GUID, prefab lookup and its start event, piece configs,
// custom pieces and the piece manager), written from those calls.
using System;
using System.Collections.Generic;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn
{
    /// <summary>
    /// Loaded by the chainloader like any plugin, so a dependency on its GUID is met.
    /// </summary>
    [BepInPlugin(ModGuid, "Jotunn", "2.0.0")]
    public class Main : BaseUnityPlugin
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public string CraftingStation { get; set; }
        public bool Enabled { get; set; } = true;
        public Sprite Icon { get; set; }
        internal readonly List<(string Item, int Amount, bool Recover)> Requirements = new List<(string, int, bool)>();
        public void AddRequirement(string item, int amount, bool recover) => Requirements.Add((item, amount, recover));
    }
}

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        private static GameObject container;
        private static readonly Dictionary<string, Piece.PieceCategory> customCategories = new Dictionary<string, Piece.PieceCategory>();

        /// <summary>
        /// Clones the vanilla prefab baseName under an inactive container and names the clone.
        /// </summary>
        public CustomPiece(string name, string baseName, PieceConfig config) : this(Clone(name, baseName), true, config) { }

        public CustomPiece(GameObject prefab, bool fixReference, PieceConfig config)
        {
            PiecePrefab = prefab;
            Config = config;
            Piece piece = prefab ? prefab.GetComponent<Piece>() : null;
            if (!piece) return;
            piece.m_name = config.Name;
            piece.m_description = config.Description;
            piece.m_icon = config.Icon;
            piece.m_category = Category(config.Category);
            GameObject station = PrefabManager.Instance.GetPrefab(config.CraftingStation);
            piece.m_craftingStation = station ? station.GetComponent<CraftingStation>() : null;
            piece.m_resources = config.Requirements.ConvertAll(r =>
            {
                GameObject item = PrefabManager.Instance.GetPrefab(r.Item);
                return new Piece.Requirement { m_resItem = item ? item.GetComponent<ItemDrop>() : null, m_amount = r.Amount, m_recover = r.Recover };
            }).ToArray();
        }

        public GameObject PiecePrefab { get; }
        internal PieceConfig Config { get; }
        public bool IsValid() => PiecePrefab && PiecePrefab.GetComponent<Piece>();

        private static GameObject Clone(string name, string baseName)
        {
            GameObject original = PrefabManager.Instance.GetPrefab(baseName);
            if (!original) return null;
            if (!container)
            {
                container = new GameObject("Jotunn_PrefabContainer");
                container.SetActive(false);
                Object.DontDestroyOnLoad(container);
            }
            GameObject clone = Object.Instantiate(original, container.transform, false);
            clone.name = name;
            return clone;
        }

        /// <summary>
        /// A PieceCategory name maps to that value; any other name gets its own new value.
        /// </summary>
        private static Piece.PieceCategory Category(string name)
        {
            if (Enum.IsDefined(typeof(Piece.PieceCategory), name)) return (Piece.PieceCategory)Enum.Parse(typeof(Piece.PieceCategory), name);
            if (!customCategories.TryGetValue(name, out Piece.PieceCategory value))
                customCategories[name] = value = (Piece.PieceCategory)(Enum.GetValues(typeof(Piece.PieceCategory)).Length + customCategories.Count);
            return value;
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;
        internal readonly Dictionary<string, GameObject> CustomPrefabs = new Dictionary<string, GameObject>();

        /// <summary>
        /// Raised by the game once its content is loaded.
        /// </summary>
        public static void InvokeOnVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        /// <summary>
        /// A registered custom prefab first, else the game's prefab of that name, else null.
        /// </summary>
        public GameObject GetPrefab(string name) =>
            CustomPrefabs.TryGetValue(name, out GameObject prefab) ? prefab
            : ZNetScene.instance ? ZNetScene.instance.m_prefabs.Find(p => p.name == name) : null;
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();
        private readonly Dictionary<string, CustomPiece> pieces = new Dictionary<string, CustomPiece>();

        /// <summary>
        /// False for an invalid piece or a name already added; else registers the prefab and, when
        /// enabled, appends it to the named piece table.
        /// </summary>
        public bool AddPiece(CustomPiece customPiece)
        {
            if (!customPiece.IsValid() || pieces.ContainsKey(customPiece.PiecePrefab.name)) return false;
            GameObject prefab = customPiece.PiecePrefab;
            pieces.Add(prefab.name, customPiece);
            PrefabManager.Instance.CustomPrefabs[prefab.name] = prefab;
            GameObject tableObject = PrefabManager.Instance.GetPrefab(customPiece.Config.PieceTable);
            PieceTable table = tableObject ? tableObject.GetComponent<PieceTable>() : null;
            if (table && customPiece.Config.Enabled) table.m_pieces.Add(prefab);
            return true;
        }

        public CustomPiece GetPiece(string name) => pieces.TryGetValue(name, out CustomPiece piece) ? piece : null;
    }
}
