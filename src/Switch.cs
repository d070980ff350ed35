/*
 * Toggles a switch when a message arrives through onoff. It fires an animator trigger, moves a
 * linked Mover to match the new state and calls a linked Doit. Start names the object from its x
 * and z position truncated to whole numbers.
 */
using UnityEngine;

public class Switch : MonoBehaviour {
    Animator anim;
    public bool ison;
    public bool isempty;
    public GameObject gomover;
    public GameObject doitobject;
    Doit doitscript;
    Mover mover;
	// Use this for initialization
	void Start () {
        if (doitobject != null) {
            doitscript = (Doit)doitobject.GetComponent(typeof(Doit));
        }

        anim = GetComponent<Animator>();
        name = string.Format("switch.{0}.{1}", (int)transform.position.x, (int)transform.position.z);
        if (gomover) {
            mover = gomover.GetComponent<Mover>();
        }
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// The trigger is chosen from the state before the flip: DoOpen when ison was true, DoClose
    /// otherwise. force with setstate leaves ison equal to setstate after the flip.
    /// </summary>
    public bool onoff(bool setstate, bool force) {
        // returns the new state
        // received rpc switch message
        if (force) {
            ison = !setstate;
        }
        if (ison) {
            anim.SetTrigger("DoOpen");
        } else {
            anim.SetTrigger("DoClose");
        }
        ison = !ison;
        if (mover) {
            mover.domove(ison);
        }
        if (doitscript != null) {
            doitscript.doit();
        }
        return ison;
    }
}
