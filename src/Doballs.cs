using UnityEngine;

public class Doballs : MonoBehaviour, Doit
{
  // Start is called before the first frame update
  void Start()
  {

  }

  // Update is called once per frame
  void Update()
  {

  }

  // this does instant drop, then one cannot gather coins
  public void doit()
  {
    // drops ball on top of object
    Vector3 at = transform.position;
    // Every call drops a new ball with a fresh uid, 3 units above this object.
    World.net_senddrop(NewDrop.simpledrop(Oname.Ball.ToString(), World.next_uid(),
      new Vector3(at.x, at.y + 3, at.z), World.get_pid() ,
      Quaternion.identity, Vector3.zero));
  }
}
