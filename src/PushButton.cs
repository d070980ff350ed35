/*
 * Toggles a button's state, shows its Top child only while on, and calls the linked Doit component
 * on each press. Start names the object from its position times four, truncated, so (1.3, 0, 2.6)
 * becomes button.5.0.10.
 */
using UnityEngine;

public class PushButton : MonoBehaviour {
    public bool ison;
    public GameObject doitobject;
    GameObject top;
    Transform toptran;
    Doit doitscript; // component activated by button
    // Use this for initialization
    void Start() {
        if (doitobject != null) {
            doitscript = (Doit)doitobject.GetComponent(typeof(Doit));
        }
        name = string.Format("button.{0}.{1}.{2}",
            (int)(transform.position.x * 4), (int)(transform.position.y * 4), (int)(transform.position.z * 4));
        toptran = transform.Find("Top");
        if (toptran != null) {
            top = toptran.gameObject;
            top.SetActive(false);
        }

    }

    /// <summary>
    /// With force set, ison is first set to the opposite of setstate so that the toggle below ends
    /// exactly at setstate. Without force the state simply flips.
    /// </summary>
    public bool onoff(bool setstate, bool force) {
        // setstate = desired state for force
        // otherwise we just toggle it
        if (force) {
            ison = !setstate;
        }
        ison = !ison;
        if (top != null) {
            top.SetActive(ison);
        }
        if (doitscript != null) {
            doitscript.doit();
        }
        return ison;
    }
}
