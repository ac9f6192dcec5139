/*
 * Sets up a spawned enemy as a soldier, a sky diver or a rope-descending commando, and handles the
 * landing of the last two. Awake caches components and hangs the rifle on the back, and Start
 * picks a setup by type. Sky divers and commandos begin with the NavMeshAgent and the ShipEnemy
 * script disabled and isGroundChecking set. FixedUpdate then moves them down each physics step and
 * casts a short ray for ground tagged landOnTag. On landing the rifle goes to the hand, the
 * Soldier animator flag is set, and the agent and ShipEnemy come back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VALSANO.Enemy
{
    public class SpecialEnemy : MonoBehaviour
    {

        public Type type;

        #region Common
        [Header(".....Common...........")]
        Ray ray;
        RaycastHit hit;
        public GameObject rayStartPoint;
        public bool isGroundChecking;
        public float fallingSpeed;
        [HideInInspector]
        public ShipEnemy _enemy;
        [HideInInspector]
        public NavMeshAgent agent;
        [HideInInspector]
        public Animator anim;
        AudioSource audioSource;
        #endregion

        #region Sky Divers
        [Header("........Sky Divers.........")]
        public Animator parachuteAnim;
        #endregion

        #region  Rifle
        [Header("....Rifle...")]
        public GameObject handRifle;
        public GameObject backHangRifle;
        Vector3 startPos;
        Vector3 endPos;
        #endregion

        #region Commando
        [Header("...........Commando.............")]
        public LineRenderer ropeLine;
        public Transform ropeHandPoint;
        public Transform ropeJumpPoint;
        public string landOnTag = "Dirt";

        #endregion

        void ShowRifle(string Name = "Back")
        {
            if (Name.Equals("Hand"))
            {
                handRifle.SetActive(true);
                backHangRifle.SetActive(false);
            }
            else
            {
                handRifle.SetActive(false);
                backHangRifle.SetActive(true);
            }
        }

        // Use this for initialization
        void Awake()
        {
            _enemy = gameObject.GetComponent<ShipEnemy>();
            agent = gameObject.GetComponent<NavMeshAgent>();
            anim = gameObject.GetComponent<Animator>();
            audioSource = gameObject.GetComponent<AudioSource>();
            // The Animator receives the enum's integer index, so reordering Type changes the value
            // sent.
            anim.SetFloat("SoldierType", (int)type);
            ShowRifle("Back");

        }

        // Use this for initialization
        void Start()
        {
            if (type.Equals(Type.SkyDiver))
            {
                SkyDiverEnemy();
            }
            else if (type.Equals(Type.Commando))
            {
                CommandoEnemy();
            }
            else if (type.Equals(Type.Soldier))
            {

                SoldierEnemy();
            }
            else
            {
                // Any type other than the three named ones also sets the Soldier animator flag
                // before the soldier setup.
                anim.SetBool("Soldier", true);
                SoldierEnemy();
            }
        }

        void FixedUpdate()
        {

            // The flag is read once per step, so on the step that lands the unit the falling move
            // below still runs once after RaycastGroundCheck clears it.
            if (isGroundChecking)
            {
                RaycastGroundCheck();
                if (type.Equals(Type.SkyDiver))
                {
                    SkyDiverFalling();
                }
                if (type.Equals(Type.Commando))
                {
                    CommandoFalling();
                }
            }
        }

        void SoldierEnemy()
        {
            // A soldier starts grounded, with the hand rifle, no Rigidbody, the agent and
            // ShipEnemy on, and the parachute hidden.
            ShowRifle("Hand");
            isGroundChecking = false;
            if (gameObject.GetComponent<Rigidbody>())
                Destroy(gameObject.GetComponent<Rigidbody>());

            if (agent)
            {
                agent.enabled = true;
                _enemy.enabled = true;
            }
            DamageFromThis(false);
            parachuteAnim.gameObject.SetActive(false);
        }

        void SkyDiverEnemy()
        {
            if (agent)
            {
                agent.enabled = false;
                _enemy.enabled = false;
            }
            parachuteAnim.gameObject.SetActive(true);
            DamageFromThis(true);
            isGroundChecking = true;
        }

        void SkyDiverFalling()
        {

            // Translate defaults to local space, so this moves along the unit's own down axis at
            // fallingSpeed units per second; inside FixedUpdate, Time.deltaTime is the fixed step.
            transform.Translate(Vector3.down * Time.deltaTime * fallingSpeed);

        }

        void SkyDiverOnGround()
        {
            // Clearing the flag stops FixedUpdate from moving the unit or checking for ground
            // again.
            isGroundChecking = false;
            if (gameObject.GetComponent<Rigidbody>())
                Destroy(gameObject.GetComponent<Rigidbody>());

            if (agent)
            {
                agent.enabled = true;
                _enemy.enabled = true;
            }
            DamageFromThis(false);
            parachuteAnim.enabled = true;
        }

        #region Commando
        void CommandoEnemy()
        {
            // The parachute is hidden only when the agent was present and enabled at this point.
            if (agent && agent.enabled)
            {
                agent.enabled = false;
                _enemy.enabled = false;
                parachuteAnim.gameObject.SetActive(false);
            }
            isGroundChecking = true;
            ropeLine.gameObject.SetActive(true);

        }


        /// <summary>
        /// The agent comes on at once, but the ShipEnemy script waits one second after landing; the
        /// unit is also detached from its parent transform.
        /// </summary>
        IEnumerator CommandoOnGround()
        {

            isGroundChecking = false;
            if (gameObject.GetComponent<Rigidbody>())
                Destroy(gameObject.GetComponent<Rigidbody>());

            if (agent && !agent.enabled)
            {
                agent.enabled = true;
            }

            DamageFromThis(false);
            transform.parent = null;

            yield return new WaitForSeconds(1);

            if (_enemy && !_enemy.enabled)
            {
                _enemy.enabled = true;
            }

            ropeLine.gameObject.SetActive(false);
            StopCoroutine(CommandoOnGround());
        }

        void CommandoFalling()
        {

            transform.Translate(Vector3.down * Time.deltaTime * fallingSpeed);
            // Index 1 follows the hand and index 0 the jump point, so the rope stretches from
            // where the commando left to its hand as it falls.
            ropeLine.SetPosition(1, ropeHandPoint.position);
            ropeLine.SetPosition(0, ropeJumpPoint.position);
        }
        #endregion

        void DamageFromThis(bool thisDamage)
        {
        }

        public void RaycastGroundCheck()
        {
            // Casts along rayStartPoint's forward axis, so that object must face the ground, and
            // only hits within 0.5 units count.
            ray = new Ray(rayStartPoint.transform.position, rayStartPoint.transform.forward);
            if (Physics.Raycast(ray, out hit, 0.5f))
            {

                // A hit on any other tag is ignored and the fall goes on.
                if (hit.collider.tag.Equals(landOnTag))
                {
                    ShowRifle("Hand");
                    anim.SetBool("Soldier", true);

                    // Sky divers land at once. Commandos land through a coroutine that clears
                    // isGroundChecking before its first yield, so it is not started again on the
                    // next step.
                    if (type.Equals(Type.SkyDiver))
                        SkyDiverOnGround();

                    else if (type.Equals(Type.Commando))
                        StartCoroutine(CommandoOnGround());


                    print("Ground");
                }
            }
        }

    }
}
