/*
 * Button that drops an inventory slot when the pointer is released far from where it went down,
 * reading the slot index from the object's name.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class ButtonDrag : Button
{
  Vector2 start;

  protected override void Start()
  {
  }

  public override void OnPointerDown(PointerEventData eventData)
  {
    base.OnPointerDown(eventData);
    start = eventData.position;
  }

  public override void OnPointerUp(PointerEventData eventData)
  {
    base.OnPointerUp(eventData);
    // 3000 is a squared distance, about 55 pixels of drag.
    float d = Vector2.SqrMagnitude(eventData.position - start);
    if (d > 3000)
    {
      World.Log("Dropping ");
      World.drop_only(int.Parse(transform.name));
    }
    else
      World.Log("not dropping  {0} dist {1}", transform.name, d);
  }
}
