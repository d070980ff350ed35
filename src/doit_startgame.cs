using System;
using UnityEngine;
using static UnityEngine.Random;

public class doit_startgame : MonoBehaviour, Doit
{
  // Start is called before the first frame update
  void Start()
  {

  }

  // Update is called once per frame
  void Update()
  {

  }

  /// <summary>
  /// Doit hook that starts the game when triggered, for example by a code pad.
  /// </summary>
  public void doit()
  {
    World.start_hg();
  }
}
