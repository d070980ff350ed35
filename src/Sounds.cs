/*
 * Plays clips indexed by the Clips enum, so the clips list order must follow the enum values.
 * While a clip is playing, one request waits in que, and a newer request replaces an older one.
 * Update plays the waiting clip once the source is idle.
 */
using UnityEngine;
using System.Collections.Generic;

public class Sounds : MonoBehaviour {
    public AudioSource src;
    public List<AudioClip> clips;
    // Use this for initialization
    void Start() {
    }

    public void init (AudioSource source) {
        src = source;
    }
    private Clips que = Clips.None;
    // Update is called once per frame
    void Update() {
        if (que == Clips.None) return;
        if (src.isPlaying) return;
        play(que);
        que = Clips.None;
    }

    public void play (Clips cname) {
        if (cname == Clips.None) return;
        if (src.isPlaying) {
            que = cname;
            return;
        }
        src.PlayOneShot(clips[(int)cname]);
    }
    public void setvolume (float f) {
        src.volume = f;
    }
}
