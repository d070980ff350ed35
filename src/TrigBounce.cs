using UnityEngine;

/// <summary>
/// Launches any FirstPersonController that enters, to a height of howhigh.
/// </summary>
public class TrigBounce : MonoBehaviour
{
    public float howhigh = 20.0f;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    void OnTriggerEnter(Collider other) {
        GameObject xgo = other.gameObject;
        World.Log("Enter {0}", xgo.name);
        // Colliders without a FirstPersonController are logged and otherwise ignored.
        FirstPersonController fp = xgo.GetComponent<FirstPersonController>();
        if (fp) {
            fp.setjumping(howhigh);
        }
    }
    void OnTriggerExit(Collider other) {
    }
}
