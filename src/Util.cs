/*
 * Maps a screen position to a world point at the camera's near clip plane, ignoring the given
 * depth.
 */
using UnityEngine;

public class Util : MonoBehaviour
{
    public static Vector3 ScreenToWorld(Camera camera, Vector3 position)
    {
        position.z = camera.nearClipPlane;
        return camera.ScreenToWorldPoint(position);
    }
}
