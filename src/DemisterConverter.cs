/*
 * Builds buildable hammer pieces from the two native demister prefabs. Each source is cloned under
 * an inactive staging object, and its pedestal is moved so its lowest point sits on the root
 * origin. Its layers are aligned with a black marble block, drop and destructible behaviour are
 * removed, and a Piece with icon, effects and a three-item recipe is attached. The result is
 * handed to Jotunn. Categories and usage flags come from HammerCategories, so its Initialize must
 * have run first. Any failure discards the staging object and logs, without affecting the other
 * registration.
 */
using BepInEx.Logging;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace MissingMarble;

internal static class DemisterConverter
{
    internal static void RegisterAll(ManualLogSource logger)
    {
        // The last three arguments are the BlackMarble, Copper and Wisp amounts; the large light
        // costs twice the standard one.
        TryRegister(logger, "dverger_demister", "MM_Dvergr_WispLight", "Dvergr Wisp Light", 1, 2, 1);
        TryRegister(logger, "dverger_demister_large", "MM_Dvergr_WispLight_Large", "Dvergr Large Wisp Light", 2, 4, 2);
    }

    /// <summary>
    /// The snap point is created inactive, tagged "snappoint" and given the parent's layer. Its
    /// name is a localization token that LocalizationDiagnostics later resolves.
    /// </summary>
    internal static void AddSnap(Transform parent, Vector3 position)
    {
        GameObject go = new GameObject("$hud_snappoint_bottom");
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        go.layer = parent.gameObject.layer;
        go.tag = "snappoint";
    }

    /// <summary>
    /// Each call is isolated by its own try/catch, so the first light failing does not stop the
    /// second.
    /// </summary>
    private static void TryRegister(ManualLogSource logger, string sourceName, string id, string displayName,
        int marble, int copper, int wisp)
    {
        GameObject? staging = null;
        try
        {
            PrefabManager pm = PrefabManager.Instance;
            GameObject? source = pm.GetPrefab(sourceName);
            GameObject? block = pm.GetPrefab("blackmarble_2x2x1");
            GameObject? lure = pm.GetPrefab("piece_wisplure");
            // The new id must not already exist as a prefab, which prevents double registration if
            // this runs twice.
            if (!source || !block || pm.GetPrefab(id)) throw new System.InvalidOperationException("Source/reference missing or duplicate ID.");
            Piece blockPiece = block.GetComponent<Piece>();
            if (!blockPiece || !blockPiece.m_icon || !source.GetComponent<WearNTear>() ||
                !source.GetComponent<ZNetView>() || source.GetComponent<Piece>()) throw new System.InvalidOperationException("Unexpected source/reference components.");

            foreach (string recipeItem in new[] { "BlackMarble", "Copper", "Wisp" })
                if (!pm.GetPrefab(recipeItem)) throw new System.InvalidOperationException("Missing recipe item: " + recipeItem);

            // Destroying this single object in the catch block also removes the clone, so a
            // failure leaves nothing behind.
            staging = new GameObject("MissingMarble_Staging_" + id);
            staging.SetActive(false);
            Object.DontDestroyOnLoad(staging);
            // Instantiate inactive before Component destruction so Unity Awake cannot run.
            GameObject instance = Object.Instantiate(source, staging.transform, false);
            instance.name = id;
            instance.transform.localPosition = Vector3.zero;

            Transform pedestal = instance.transform.Find("New");
            if (!pedestal) throw new System.InvalidOperationException("Missing pedestal.");
            BoxCollider box = pedestal.GetComponent<BoxCollider>();
            if (!box || !box.enabled) throw new System.InvalidOperationException("Missing pedestal collider.");
            float minLocalY = float.PositiveInfinity;
            // Visits all eight box corners (each axis sign ±1), converts them to the instance's
            // local space and keeps the lowest y. For example, a unit box centred at local y 0.3
            // under an unrotated, unscaled pedestal gives minLocalY = -0.2.
            for (int x = -1; x <= 1; x += 2) for (int y = -1; y <= 1; y += 2) for (int z = -1; z <= 1; z += 2)
                {
                    Vector3 corner = box.center + Vector3.Scale(box.size * 0.5f, new Vector3(x, y, z));
                    Vector3 point = instance.transform.InverseTransformPoint(box.transform.TransformPoint(corner));
                    minLocalY = Mathf.Min(minLocalY, point.y);
                }
            // Only direct children move. Subtracting minLocalY, for example -0.2, lifts them by
            // 0.2 m, so the pedestal bottom lands at y = 0.
            foreach (Transform child in instance.transform)
                child.localPosition -= Vector3.up * minLocalY;

            instance.layer = block.layer;
            foreach (Collider collider in instance.GetComponentsInChildren<Collider>(true))
                collider.gameObject.layer = block.layer;
            // DestroyImmediate is used because the clone never becomes active and must lose these
            // components before Jotunn copies it.
            foreach (DropOnDestroyed drop in instance.GetComponentsInChildren<DropOnDestroyed>(true)) Object.DestroyImmediate(drop);
            foreach (Destructible destructible in instance.GetComponentsInChildren<Destructible>(true)) Object.DestroyImmediate(destructible);

            Piece piece = instance.AddComponent<Piece>();
            Piece? lurePiece = lure ? lure.GetComponent<Piece>() : null;
            // Unity's bool conversion treats a missing lure or icon as false, so the block icon is
            // the fallback.
            piece.m_icon = lurePiece && lurePiece.m_icon ? lurePiece.m_icon : blockPiece.m_icon;
            piece.m_canRotate = true;
            piece.m_canBeRemoved = true;
            piece.m_placeEffect = blockPiece.m_placeEffect;

            // Only the standard demister gets the effect adjustment and a bottom snap point at the
            // origin, which after the shift is the pedestal base. The large one keeps its native
            // layout.
            if (sourceName == "dverger_demister")
            {
                Transform enabledRoot = instance.transform.Find("_enabled");
                Transform? visual = enabledRoot ? enabledRoot.Find("demister_ball (1)") : null;
                if (enabledRoot && visual)
                {
                    enabledRoot.localPosition -= Vector3.up * 0.09f;
                    visual.localScale *= 0.8f;
                    logger.LogInfo("Missing Marble: standard wisp effect group lowered 0.09 m; orb scale factor 0.8.");
                }
                else
                    logger.LogWarning("Missing Marble: standard wisp visual hierarchy changed; retaining native effects.");
                AddSnap(instance.transform, Vector3.zero);
            }

            var config = new PieceConfig
            {
                Name = displayName,
                Description = "A Dvergr light that dispels mist.",
                PieceTable = "_HammerPieceTable",
                Category = HammerCategories.For(id),
                CraftingStation = "piece_stonecutter",
                Enabled = true,
                Icon = piece.m_icon
            };
            // With the amounts passed in, the standard light costs 1 BlackMarble, 2 Copper and 1
            // Wisp.
            config.AddRequirement("BlackMarble", marble, true);
            config.AddRequirement("Copper", copper, true);
            config.AddRequirement("Wisp", wisp, true);

            var custom = new CustomPiece(instance, false, config);
            if (!custom.IsValid()) throw new System.InvalidOperationException("Custom piece validation failed.");
            // Usage flags are written to Jotunn's piece prefab rather than the clone, before it is
            // submitted. In dedicated mode this call does nothing.
            HammerCategories.ApplyUsage(custom.PiecePrefab.GetComponent<Piece>(), id, logger);
            if (!PieceManager.Instance.AddPiece(custom)) throw new System.InvalidOperationException("Jotunn rejected custom piece.");
            logger.LogInfo($"Missing Marble category: {id}; requested={config.Category}; prefab={custom.PiecePrefab.GetComponent<Piece>().m_category}");
            logger.LogInfo($"Missing Marble: submitted {id} to Jotunn; pedestal offset={(-minLocalY).ToString("F3", System.Globalization.CultureInfo.InvariantCulture)} m.");
        }
        catch (System.Exception e)
        {
            // The staging object may still be null if the failure happened during the reference
            // checks.
            if (staging) Object.DestroyImmediate(staging);
            logger.LogError($"Missing Marble demister conversion failed ({sourceName}): {e}");
        }
    }
}
