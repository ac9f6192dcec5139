using UnityEngine;

public class KS_RagdollControl : MonoBehaviour
{

    public bool destroy;
    public float destroyTime = 5;
    public float colliderDestroyTime = 1;
    // use this for initialization
    void Start()
    {

        // Removing the body is optional. The BoxCollider goes sooner, after colliderDestroyTime (1
        // s by default).
        if (destroy)
        {
            Destroy(gameObject, destroyTime);
        }

        if (gameObject.GetComponent<BoxCollider>())
        {
            Destroy(gameObject.GetComponent<BoxCollider>(), colliderDestroyTime);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
