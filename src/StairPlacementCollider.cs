using BepInEx.Logging;
using UnityEngine;

namespace MissingMarble;

internal static class StairPlacementCollider
{
    /// <summary>
    /// Puts every collider object of the prefab on the root's layer, so placement finds the whole
    /// stair, the way DemisterConverter and PostConverter move colliders to the block's layer.
    /// </summary>
    internal static void Apply(GameObject prefab, ManualLogSource logger)
    {
        Collider[] colliders = prefab.GetComponentsInChildren<Collider>(true);
        // Throws unless the prefab is inactive and has a collider, so an unexpected prefab is never
        // partly edited.
        if (prefab.activeInHierarchy || colliders.Length == 0)
            throw new System.InvalidOperationException("Unexpected stair collider hierarchy or active prefab: " + prefab.name);
        int moved = 0;
        foreach (Collider collider in colliders)
        {
            if (collider.gameObject.layer == prefab.layer) continue;
            collider.gameObject.layer = prefab.layer;
            moved++;
        }
        logger.LogInfo("Missing Marble: " + prefab.name + " placement colliders on layer " + prefab.layer + "; moved " + moved + " collider objects.");
    }
}
