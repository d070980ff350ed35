/*
 * Redraws the inventory bar: refresh destroys all previous slot objects and builds one per merged
 * item from the Prefabs/topleft prefab, placed left to right on the canvas. Each slot shows the
 * item's sprite from Sprites/<name>_2d, its stack count when it is not 1, and its 1-based slot
 * number. Clicking a slot activates that index through World.activate_only, and the slot's name
 * carries the same index for drag-to-drop.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class Carrying2d : MonoBehaviour
{
  public GameObject canvas;

  private void Start()
  {
  }


  List<GameObject> glist = new List<GameObject>();

  public void refresh(List<Anitem> list)
  {
    int offset = 0;

    foreach (GameObject x in glist)
    {
      Destroy(x);
    }
    glist.Clear();
    foreach (Anitem s in list)
    {
      World.Log("refresh: {0} {1}", s.oname.ToString(), s.nstack);
      glist.Add(add_prefab(s.oname.ToString(), offset++, s.nstack));
    }
  }

  private T GetChildComponentByName<T>(string name) where T : Component
  {
    foreach (T component in GetComponentsInChildren<T>(true))
    {
      if (component.gameObject.name == name)
        return component;
    }
    return default(T);
  }

  private GameObject add_prefab(string name, int offset,int nstack)
  {
    float scale = 0.09f;
    string path = string.Format("Sprites/{0}_2d", name);
    GameObject proto = Resources.Load("Prefabs/topleft", typeof(GameObject)) as GameObject;
    // x is 60 * offset * 0.09 * 10 = 54 units per slot, so slot 2 sits at 108.
    GameObject G = GameObject.Instantiate(proto, new Vector3(60 * offset * scale*10, -20, 0), Quaternion.identity);
    G.transform.SetParent(canvas.transform,false);
    var tlist = G.GetComponentsInChildren<TextMeshProUGUI>();
    string s = string.Format("{0}", nstack);
    if (nstack == 1)
      s = "";
    string s2= string.Format("{0}", offset + 1);
    foreach (var x in tlist)
    {
      if (x.name == "txt")
        x.SetText(s);
      if (x.name == "txt2")
        x.SetText(s2);
    }

    var img = G.GetComponent<Image>();
    Texture2D tex = Resources.Load<Texture2D>(path);
    if (tex == null)
      Debug.Log("Unable to load sword texture png " + path);
    else
      img.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.0f, 0.0f));
    G.transform.localScale = new Vector3(scale, scale, scale);
    Button button = G.GetComponent<Button>();
    // offset is a parameter of this call, so each button's closure reports its own index.
    button.onClick.AddListener(() => { TaskOnClick(offset); });
    button.name=string.Format("{0}",offset); //myid used for dragging
    return G;
  }

  // Update is called once per frame
  private void Update()
  {
  }

  private void TaskOnClick(int i)
  {
    World.Log("You have clicked the button! {0}", i);
    World.activate_only(i);
  }
}
