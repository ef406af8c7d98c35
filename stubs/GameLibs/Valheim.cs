// Stand-in for the game's own types (global namespace, as in the game). It is not the game: it
// holds only the components, fields and localization that the plugin, the Jotunn stand-in and the
// game start use, written from those uses.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public enum PieceCategory
    {
        Misc = 0,
        Crafting = 1,
        BuildingWorkbench = 2,
        BuildingStonecutter = 3,
        Furniture = 4
    }

    [Flags]
    public enum UsageTagFlags
    {
    }

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
        public bool m_recover;
    }

    public Sprite m_icon;
    public string m_name = "";
    public string m_description = "";
    public PieceCategory m_category;
    public UsageTagFlags m_usage;
    public bool m_canRotate;
    public bool m_canBeRemoved;
    public EffectList m_placeEffect = new EffectList();
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
}

public class WearNTear : MonoBehaviour
{
    public enum MaterialType
    {
    }

    public MaterialType m_materialType;
    public float m_health;
    public HitData.DamageModifiers m_damages;
    public bool m_supports;
    public bool m_noSupportWear;
    public bool m_noRoofWear;
    public bool m_staticPosition;
    public bool m_burnable;
    public bool m_ashDamageResist;
    public EffectList m_destroyedEffect = new EffectList();
    public EffectList m_hitEffect = new EffectList();
    public bool m_autoCreateFragments;
}

public class HitData
{
    public struct DamageModifiers
    {
    }
}

public class EffectList
{
}

public class ZNetView : MonoBehaviour { }
public class Destructible : MonoBehaviour { }
public class DropOnDestroyed : MonoBehaviour { }
public class StaticPhysics : MonoBehaviour { }
public class RandomPieceRotation : MonoBehaviour { }
public class SimpleMeshCombine : MonoBehaviour { }
public class CraftingStation : MonoBehaviour { }

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public PieceTable m_buildPieces;
        }
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

/// <summary>
/// Holds the game's prefabs; the game start fills it.
/// </summary>
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    private void Awake() => instance = this;
}

public class Localization
{
    public static Localization instance { get; } = new Localization();
    private readonly Dictionary<string, string> words = new Dictionary<string, string>();
    public string GetSelectedLanguage() => "English";
    public void AddWord(string key, string text) => words[key] = text;

    /// <summary>
    /// Replaces each $token from the selected language's table; an unknown one becomes [token].
    /// </summary>
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => words.TryGetValue(m.Groups[1].Value, out string word) ? word : "[" + m.Groups[1].Value + "]");
}
