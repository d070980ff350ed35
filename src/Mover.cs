/*
 * Moves its object toward a target in 60 per-frame steps while holding the starting rotation. When
 * switched on the target is absmove, or start plus relmove if that is nonzero. When switched off
 * the target is the recorded start position.
 */
using UnityEngine;

public class Mover : MonoBehaviour {
    public Vector3 absmove;
    public Vector3 relmove;
    private Quaternion oldrot;

	// Use this for initialization
	void Start () {
        oldpos = transform.position;
        oldrot = transform.rotation;
        if (relmove != Vector3.zero) {
            absmove = oldpos + relmove;
        }
    }

	// Update is called once per frame
	void Update () {
        if (nsteps > 0) {
            nsteps--;
            transform.SetPositionAndRotation(transform.position + stepsize, oldrot);
        }
    }
    int nsteps;
    Vector3 stepsize;
    Vector3 oldpos;

    public void domove(bool ison) {
        Vector3 newpos = absmove;
        if (!ison) {
            newpos = oldpos;
        }
        newpos -= transform.position;
        nsteps = 60;
        // Example: a target 6 units from the current position gives a step of 0.1 units per frame
        // for 60 frames, so the travel time depends on frame rate.
        stepsize = newpos / nsteps;
    }
}
