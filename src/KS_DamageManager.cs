/*
 * Turns a weapon hit on this collider into a damageHit message for the object set in
 * damageGameObject. Colliders tagged Head send the fixed headShotDamage of 210, whatever the
 * weapon's damage. Every other collider sends the damage it was given. The direction, attacker,
 * player and explosion arguments are not read here.
 */
using UnityEngine;
using UnityEngine.UI;

public class KS_DamageManager : MonoBehaviour
{
    public Type typeOfEnemy;
    private bool headShotState;

    [Tooltip("Amount to increase or decrease base damage of weapon hit on this collider (increase for head shots, decrease for limb hits).")]
    public const float headShotDamage = 210;

    [Tooltip("Amount of physics force to apply with weapon hit on this collider.")]
    public float damageForce = 2.75f;

    [Tooltip("Sound effect to use for a hit on this collider (doesn't have to be a head shot).")]
    public AudioClip headShot;

    #region Declaration
    private Transform myTransform;
    private Rigidbody thisRigidBody;

    [Header("GameObject OF Damage Script")]
    public GameObject damageGameObject;
    #endregion

    public enum Type { Normal, SpecialEnemy };
    // called when the weapon has figured out what it hit for damage 
    public void ApplyDamage(float damage, Vector3 attackDir, Vector3 attackerPos, Transform attacker, bool isPlayer, bool isExplosion)
    {

        if (damageGameObject)
        {
            if (gameObject.tag.Equals("Head"))
            {

                // With DontRequireReceiver, SendMessage raises no error when no component on the
                // target has a damageHit method.
                damageGameObject.SendMessage("damageHit", headShotDamage, SendMessageOptions.DontRequireReceiver);

            }
            else
            {
                damageGameObject.SendMessage("damageHit", damage, SendMessageOptions.DontRequireReceiver);

            }
        }
        else
        {
            print("Damage gamobject reference missing");
        }
    }


    // use this for initialization
    void Start()
    {
    }


    /// <summary>
    /// Each time the component is enabled, it caches the transform and its Rigidbody and clears
    /// headShotState.
    /// </summary>
    void OnEnable()
    {

        myTransform = transform;
        headShotState = false;
        thisRigidBody = myTransform.GetComponent<Rigidbody>();
    }
}
