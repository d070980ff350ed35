/*
 * Forwards trigger enter and exit events of this collider to the FirstPersonController on its
 * parent, which is found once in Start.
 */
using UnityEngine;

public class Mytrigger : MonoBehaviour
{
    FirstPersonController fpc;
    void Start()
    {
        fpc = transform.parent.GetComponent<FirstPersonController>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnTriggerEnter(Collider other) {
        fpc.onenter(other);
    }

    private void OnTriggerExit(Collider other) {
        fpc.onexit(other);
    }
}
