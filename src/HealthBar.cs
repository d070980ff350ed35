/*
 * Displays a health value by writing it straight into a UI slider.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour
{
    public Slider slider;
    public void SetHealth(float f)
    {
        slider.value = f;

    }
}
