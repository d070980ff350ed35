/*
 * Plays the attached sound when a collision's relative speed exceeds 0.2, with volume set to speed
 * divided by three.
 */
using UnityEngine;

public class Mycol : MonoBehaviour {
    public AudioSource snd;
	void OnCollisionEnter(Collision collision) {
        float xmag = collision.relativeVelocity.magnitude;
        if (xmag > .2F) {
            snd.volume = xmag / 3;
            snd.Play();
        }
    }
}
