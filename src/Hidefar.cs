/*
 * Shows or hides every direct child of this object according to the distance that
 * World.find_distance_me reports for its position, checking only once every 20 frames. The hide
 * distance depends on the quality setting from Uistuff and grows by diameter. The disabled flag
 * means SetActive runs only when the state flips, not on every check.
 */
using UnityEngine;

public class Hidefar : MonoBehaviour
{
    public float diameter;

    private bool disabled = false;
    private int counter = 0;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        counter++;

        if (counter < 20)
            return;
        counter = 0;

        float d = World.find_distance_me(gameObject.transform.position);

        int quality = Uistuff.get_quality();
        // Quality 3 or above keeps 500; 2 gives 200, 1 gives 120, and 0 or below gives 80, because
        // each lower test overwrites the one before it.
        float hidedist = 500;
        if (quality < 3)
        {
            hidedist = 200;
        }

        if (quality < 2)
        {
            hidedist = 120;
        }

        if (quality < 1)
        {
            hidedist = 80;
        }

        // Example: quality 1 with diameter 30 hides the children beyond 150 units.
        hidedist += diameter;

        if (d > hidedist)
        {
            if (!disabled)
            {
                setchildren(false);
            }
            disabled = true;
            return;
        }

        if (disabled)
        {
            setchildren(true);
        }
        disabled = false;



    }

    void setchildren(bool t)
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(t);
        }
    }

}
