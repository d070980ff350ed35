using UnityEngine;

/// <summary>
/// UI button hooks; both currently do nothing.
/// </summary>
public class Uibuttons : MonoBehaviour {
    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    public void ui_attack() {
    }
    public void ui_jump() {
    }

}
