/*
 * When something enters the trigger and World.pickup_float reports that it picked up a Ball, one
 * treasure is dropped here.
 */
using UnityEngine;

public class BallTrigger : MonoBehaviour
{

  private void OnTriggerEnter(Collider other)
  {
    World.Warn("OnTriggerEnter");
    if (World.pickup_float(other.gameObject, Oname.Ball)) // I pick it up
    {
      World.drop_treasure(transform.position, 1, true);
    }
  }

  private void OnTriggerExit(Collider other)
  {
  }
}
