/*
 * Strips the single random-rotation component from the "new" child of two specific creeping black
 * marble prefabs and resets that child to identity rotation. Any other id is left untouched. An
 * unexpected hierarchy throws to the caller instead of being patched.
 */
using BepInEx.Logging;
using UnityEngine;

namespace MissingMarble;

internal static class CreepingRotationCorrection
{
    internal static void Apply(GameObject prefab, string id, ManualLogSource logger)
    {
        if (id != "MM_BlackMarble_creep_4x1x1" && id != "MM_BlackMarble_creep_4x2x1") return;
        RandomPieceRotation[] components = prefab.GetComponentsInChildren<RandomPieceRotation>(true);
        Transform child = prefab.transform.Find("new");
        // The prefab must be inactive, the "new" child must exist, and exactly one
        // RandomPieceRotation, found on that child, must be present. Otherwise no change is made.
        if (prefab.activeInHierarchy || !child || components.Length != 1 || components[0].transform != child)
            throw new System.InvalidOperationException("Unexpected creeping rotation hierarchy or active prefab: " + id);
        Object.DestroyImmediate(components[0]);
        child.localRotation = Quaternion.identity;
        if (prefab.GetComponentsInChildren<RandomPieceRotation>(true).Length != 0)
            throw new System.InvalidOperationException("Creeping rotation component removal failed: " + id);
        logger.LogInfo("Missing Marble: " + id + " RandomPieceRotation 1 -> 0; new local rotation identity.");
    }
}
