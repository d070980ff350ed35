/*
 * Has an empty OnGUI handler, so this component draws nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class Uiquality : MonoBehaviour {
    void OnGUI () {
    }
}
