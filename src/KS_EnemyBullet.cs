/*
 * Launches an enemy projectile along its forward axis at MuzzleVelocity, destroys it after
 * LifeTime seconds, and switches it off on its first collision.
 */
using UnityEngine;

public class KS_EnemyBullet : MonoBehaviour
{

    public Rigidbody rig;
    public float MuzzleVelocity = 200.0f;
    public float LifeTime = 2f;
    public float Damage = 5f;
    private Vector3 initialVelocity;


    // Called on Instantiation
    void Start()
    {

        initialVelocity = transform.forward * MuzzleVelocity;
        if (rig == null)
        {
            rig = GetComponent<Rigidbody>();
        }
        // With zero drag the speed does not fade: at 200 units per second over a 2 second life it
        // covers about 400 units.
        rig.mass = 1;
        rig.drag = 0f;
        rig.angularDrag = 0f;
        Destroy(gameObject, LifeTime);

        rig.velocity = initialVelocity;
        transform.forward = initialVelocity.normalized;
    }

    void OnCollisionEnter(Collision coll)
    {
       
        if(coll.gameObject.tag == "Player")
        {
            
        }
        gameObject.SetActive(false);

    }
}
