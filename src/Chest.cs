/*
 * Animated chest that opens or closes through openclose. On the first opening, the master client
 * drops treasure: three items, or five for a gold chest. Once open, the chest is marked empty,
 * loses its outline, moves to the Default layer and disables itself. Its name is built from the
 * integer parts of its x and z position.
 */
using UnityEngine;
using EPOOutline;

public class Chest : MonoBehaviour
{

  private Animator anim;

  private bool done;

  public bool isopen = false;
  public bool isempty = false;
  public bool isgold = false;

  void Start()
  {
    anim = GetComponent<Animator>();
    name = string.Format("chest.{0}.{1}", (int)transform.position.x, (int)transform.position.z);
  }

  void Update()
  {
    if (!done)
    {
      if (Time.time > 10)
      {
        done = true;
      }
    }
  }

  public bool openclose(bool setstate,bool force)
  {
    World.Log("openclose SET={0} FORCE={1} {2}",setstate,force,isopen);
    // With force, isopen is set to the opposite of the wanted state, so the toggle below ends on
    // setstate.
    if (force)
      isopen = !setstate;
    if (isopen)
      World.Log("Closing the door");
    else
      World.Log("Opening the door");
    if (isopen)
      anim.SetTrigger("DoClose");
    else
      anim.SetTrigger("DoOpen");
    isopen = !isopen;
    if (isopen) // just opened first time so drop contnets
      {
        if (!get_empty())
      {
        // Only the master drops treasure and marks the chest empty; other clients open it without
        // dropping anything.
        if (World.is_master())
        {
          int n = 3;
          if (isgold)
            n = 5;
          World.drop_treasure_soon(transform.position, n, isgold); // drops treasure soon
          set_empty(true);
        }
        else
        {
          World.Log("not master so no treasure");
        }
      }
      else
        World.Log("chest is empty");
    }
    else
      World.Log("state is not opened");
    if (isopen)
    {
      isempty = true;
      gameObject.GetComponent<Outlinable>().enabled=false; // outline nolonger works, so just turn it off
      gameObject.layer = LayerMask.NameToLayer("Default"); // not clickable anymore..
      enabled = false; // no more checking this script
    }
    return isopen;
  }
  public bool get_empty()
  {
    return isempty;
  }

  public void set_empty(bool x)
  {
    isempty = x;
  }

}
