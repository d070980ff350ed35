/*
 * Toggles a door's open and close animation, with force first setting isopen so that the toggle
 * ends on setstate. Its name is built from the integer parts of its position.
 */
using UnityEngine;

public class Door : MonoBehaviour
{
  private Animator anim;
  private bool done;
  private bool isopen=false;

  private AudioSource audio;
  public AudioClip dooropen;
  public AudioClip doorclose;

  void Start()
  {
    anim = GetComponent<Animator>();
    // The AudioSource may sit on this object or on a parent.
    audio = GetComponentInParent<AudioSource>();
    name = string.Format("door.{0}.{1}", (int)transform.position.x, (int)transform.position.z);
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

  public bool openclose(bool setstate, bool force)
  {
    if (force) 
      isopen = !setstate;
    // The sound follows the way the door turns. It plays only if an open clip is set.
    if (audio && dooropen)
    {
      if (!isopen)
        audio.PlayOneShot(dooropen);
      else
        audio.PlayOneShot(doorclose);
    }
    if (isopen)
      World.Log("Closing the door");
    else
      World.Log("Opening the door");
    if (isopen)
      anim.SetTrigger("Close");
    else
      anim.SetTrigger("Open");
    isopen = !isopen;
    return isopen;
  }
}
