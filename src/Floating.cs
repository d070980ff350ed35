using UnityEngine;

public class Floating : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }
    private float speed = 30f;

    private Rigidbody rb;

    public void bounce()
    {
        rb.velocity = new Vector3(.1f, 3f, 0);
    }

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // Velocity is scaled by one frame's deltaTime at wake, so the initial drift speed depends
        // on that frame's length.
        rb.velocity = new Vector3(1f, 0f, 0f) * Time.deltaTime * speed;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
