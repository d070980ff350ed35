/*
 * Teleports a grounded FirstPersonController to JumpTo when it enters the trigger. OnTriggerStay
 * repeats the attempt each physics step, and the isin latch stops repeats. Leaving the trigger
 * clears the latch and calls Teleport again with false.
 */
using UnityEngine;

public class Trigger : MonoBehaviour
{
    public GameObject JumpTo;
    bool isin;
    float last;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    void OnTriggerStay(Collider other) {
        OnTriggerEnter(other);
    }
    void OnTriggerEnter(Collider other) {
        // The latch expires 10 seconds after it was set. Example: a teleport at t=5 lets a player
        // still inside be teleported again at about t=15.
        if (Time.time - last > 10) {
            isin = false;
        }
        if (isin) return;
        last = Time.time;
        FirstPersonController fp = other.gameObject.GetComponent<FirstPersonController>();
        if (fp && fp.IsGrounded()) {
            isin = true;
            fp.Teleport(JumpTo.transform.position, true);
        }
    }
    void OnTriggerExit(Collider other) {
        isin = false;
        FirstPersonController fp = other.gameObject.GetComponent<FirstPersonController>();
        if (fp) {
            fp.Teleport(JumpTo.transform.position, false);
        }
    }
}
