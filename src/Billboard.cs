/*
 * Turns this object in every LateUpdate to face the same way as the main camera, caching the
 * camera's transform once a main camera exists.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
  private void Start()
  {
    set_camera();
  }

  private Transform maint;

  private void set_camera()
  {
    if (!maint && Camera.main)
      maint = Camera.main.transform;
  }

  private void Update()
  {
  }

  private void LateUpdate()
  {
    set_camera();
    if (!maint)
      return;
    transform.LookAt(transform.position + maint.rotation * Vector3.forward, maint.rotation * Vector3.up);
  }
}
