using UnityEngine;

public class Grenade : MonoBehaviour
{
    private World w;

    // Start is called before the first frame update
    void Start()
    {
        w = GameObject.Find("World").GetComponent<World>();
    }

    // Update is called once per frame
    void Update()
    {

    }


    /// <summary>
    /// Layer 2 is Unity's built-in Ignore Raycast layer; colliders on it never reach the World hit
    /// handler.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == 2)
            return; // ignore self
        // Start looks World up by name, so a scene without an object called "World" leaves w null
        // here.
        w.grenade_hit(transform, other);
    }

    void OnTriggerExit(Collider other)
    {
    }

}
