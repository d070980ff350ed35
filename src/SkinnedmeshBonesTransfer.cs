/*
 * Editor helper that runs in edit mode: setting getBones copies the source renderer's bones into
 * bones, and setting setBones assigns them to the target. Each flag resets after acting once.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SkinnedmeshBonesTransfer : MonoBehaviour {
	public  SkinnedMeshRenderer sourceMeshRenderer;
	public  SkinnedMeshRenderer targetMeshRenderer;
	public Transform[] bones;
	public bool getBones=false;
	public bool setBones=false;
	// Update is called once per frame
	void Update () {
		if (getBones){
			getBones=false;
			bones = sourceMeshRenderer.bones;
		}
		if (setBones){
			setBones=false;
			targetMeshRenderer.bones = bones;
		}
	}
}
