/*
 * Reads a code from button children: each child whose Top object is active adds a power of two for
 * its grid cell. A matching sum toggles ison and runs the linked Doit, or else the linked Mover.
 */
using System;
using UnityEngine;

public class CodePad : MonoBehaviour, Doit
{
  public GameObject doitobject;
  private Doit doitscript;
  public int code;
  bool ison;
  Mover mover;

  public void Start()
  {
    if (doitobject != null)
      doitscript = doitobject.GetComponent(typeof(Doit)) as Doit;
    if (doitobject)
      mover = doitobject.GetComponent<Mover>();
  }

  public void doit()
  {
    int mycode = 0;
    foreach (Transform child in transform)
    {
      if (child == transform)
        continue; // the parent is the codepad itself
      mycode += doone(child);
    }

    if (mycode == code)
    {
      ison = !ison;
      World.Warn("Code matched, running action {0}", mycode);
      if (doitscript != null)
      {
        doitscript.doit();
      }
      else if (mover)
      {
        mover.domove(ison);
      }
      else
        World.Warn("No action defined");
    }
    else
      World.Warn("Wrong code {0} {1}", code, mycode);
  }


  private int doone(Transform t)
  {
    Vector3 p = t.localPosition;
    // Cells are 0.75 apart in a three-column grid: a child at x 2.0, z -2.25 gives x 2 and y 2,
    // and adds 2^(2+6) = 256.
    int x = (int)((p.x - .50) / 0.75);
    int y = (int)((-p.z - .75) / 0.75);
    var s = t.Find("Top");
    if (s != null && s.gameObject.activeInHierarchy)
    {
      return (int)Math.Pow(2, x + y * 3);
    }
    return 0;
  }

}
