/*
 * Replaces the mesh of the first SkinnedMeshRenderer under me with the new renderer's mesh. It
 * then rebinds each bone by name to a transform under me, including inactive ones.
 */
using UnityEngine;

public class SkinnedMeshUpdater : MonoBehaviour {
    // replaces the skinned mesh on data from server
    public static void UpdateMeshRenderer(GameObject me, SkinnedMeshRenderer original, SkinnedMeshRenderer newMeshRenderer) {
        SkinnedMeshRenderer f = me.GetComponentInChildren<SkinnedMeshRenderer>();
        f.sharedMesh = newMeshRenderer.sharedMesh;
        Transform[] childTransforms = me.transform.GetComponentsInChildren<Transform>(includeInactive: true);
        Transform[] newBones = new Transform[newMeshRenderer.bones.Length];
        for (int boneOrder = 0; boneOrder < newMeshRenderer.bones.Length; ++boneOrder) {
            // A bone name with no matching child becomes null, and when names repeat the first
            // match found is used.
            newBones[boneOrder] = System.Array.Find(childTransforms, c => c.name == newMeshRenderer.bones[boneOrder].name);
        }
        f.bones = newBones;
    }
}
