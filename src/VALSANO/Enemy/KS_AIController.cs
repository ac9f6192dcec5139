/*
 * Drives a shooting enemy on a NavMeshAgent through patrol, idle, chase, aim, fire and reload
 * states. Start caches components and launches FSM, a coroutine that runs the current state's
 * handler once per frame and restarts itself until life.isDead is set. Each handler compares the
 * distance to player with targetRange and chaseStopDist. From that it changes state, agent speed
 * and destination, and the Animator bools through the animation helpers. damageHit lowers health,
 * updates the health bar and, at zero, spawns a ragdoll and destroys this object.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace VALSANO.Enemy
{

    public class KS_AIController : MonoBehaviour
    {

        #region Declaration

        #region Private
        NavMeshAgent agent;
        /// <summary>
        /// The agent's own stoppingDistance, read once in Initial and added to both the patrol and
        /// the chase stop radii.
        /// </summary>
        float agentStoppingDistance;
        AudioSource audioSource;

        Animator anim;
        #endregion

        [Header("---------------------------Type----------------------")]
        public Type type;
        [Header("-----------------Common-----------------")]
        public State state;

        [Header("-----------------PETROLING-----------------")]
        public Transform[] petrollingPoints;
        public float petrollingSpeed = 3f;
        public float petrollingStopDist = 2f;
        /// <summary>
        /// Index into petrollingPoints of the point being walked to; it wraps to 0 after the last
        /// one.
        /// </summary>
        public int currentPoint;
        public int maxPoints;

        [Header("-----------------CHASE-----------------")]
        public GameObject player;
        public float chaseSpeed = 3.5f;
        public float chaseStopDist = 10f;
        /// <summary>
        /// Detection and firing range: a player closer than this starts a chase, and Fire's raycast
        /// reaches this far.
        /// </summary>
        public float targetRange;

        [Header("-----------------AIMING-----------------")]
        public float aimingSpeed = 1f;


        [Header("-----------------FIRE-----------------")]
        public GameObject bullet;
        public Transform spawnPoint;
        public float fireRate = 1f;
        private float nextFireTime;
        /// <summary>
        /// Compared against currentAmmo, which counts shots since the last reload, not rounds left.
        /// </summary>
        public float ammoSize = 3f;
        public int currentAmmo;
        public AudioClip fireSound;

        [Header("-----------------RELOAD-----------------")]
        private float reloadEndTime;
        public float reloadTime;

        [Header("--------Power-------")]
        public Life life;

        #endregion

        #region Init
        // Use this for initialization
        void Initial()
        {
            // Initial must run before FSM, because every handler uses agent and anim.
            agent = gameObject.GetComponent<NavMeshAgent>();
            anim = gameObject.GetComponent<Animator>();
            agentStoppingDistance = agent.stoppingDistance;
            audioSource = gameObject.GetComponent<AudioSource>();
            if (player)
            {
                // When a player is set, patrol point 0 becomes the player's own transform, so the
                // first destination in Start is the player's position.
                petrollingPoints[0] = player.transform;
            }
        }

        // Use this for initialization
        void Start()
        {
            Initial();
            // NONE leaves the unit inert, because no FSM coroutine is started.
            if (!state.Equals(State.NONE))
            {
                StartCoroutine(FSM());
                // The walk to the current patrol point begins here whatever state was chosen, so
                // IDLE and PETROLING already have a path when their handlers first run.
                if (petrollingPoints[0].gameObject)
                {
                    agent.speed = petrollingSpeed;
                    WalkAnimation();
                    agent.SetDestination(petrollingPoints[currentPoint].transform.position);
                }
            }
        }

        /// <summary>
        /// After yield return null it starts a fresh FSM and ends itself, so each frame gets one
        /// handler call; it stops for good once life.isDead is true.
        /// </summary>
        IEnumerator FSM()
        {
            if (!life.isDead)
            {
                switch (state)
                {
                    case State.IDLE:
                        Idle();
                        break;
                    case State.CHASE:
                        Chase();
                        break;
                    case State.FIRE:
                        Fire();
                        break;
                    case State.AIMING:
                        Aiming();
                        break;
                    case State.RELOAD:
                        Reload();
                        break;
                    case State.PETROLING:
                        Petroling();
                        break;
                }

            }
            yield return null;

            if (life.isDead)
                StopCoroutine("FSM");
            else
            {
                StopCoroutine("FSM");
                StartCoroutine(FSM());
            }

        }

        /// <summary>
        /// Waits in place. A player within targetRange starts a chase; otherwise the unit halts
        /// within petrollingStopDist plus stoppingDistance of its path end and walks until then.
        /// </summary>
        void Idle()
        {
            if (getPlayerDistance() < targetRange)
            {
                state = State.CHASE;
                agent.Resume();
                agent.speed = chaseSpeed;
                RunAnimation();
                agent.SetDestination(player.transform.position);

            }
            else if ((agent.hasPath && agent.enabled) && (agent.remainingDistance < (petrollingStopDist + agentStoppingDistance)))
            {
                // Speed 0 keeps the last branch from switching back to the walk animation on later
                // frames, even when the path check stops matching.
                agent.Stop();
                agent.speed = 0;
                IdleAnimation();
            }
            else if (agent.speed > 0)
            {
                WalkAnimation();
            }
        }
        void Petroling()
        {
            if (getPlayerDistance() < targetRange)
            {
                state = State.CHASE;
                agent.speed = chaseSpeed;
                RunAnimation();
                agent.SetDestination(player.transform.position);

            }
            else if ((agent.hasPath && agent.enabled) && (agent.remainingDistance < (petrollingStopDist + agentStoppingDistance)))
            {
                maxPoints = petrollingPoints.Length;
                // Advancing wraps around: with 3 points, index 2 goes to 3, which is reset to 0.
                currentPoint++;

                if (currentPoint >= maxPoints)
                {
                    currentPoint = 0;
                }
                agent.SetDestination(petrollingPoints[currentPoint].transform.position);
            }
        }

        void Chase()
        {
            // The destination follows the player, so remainingDistance below is measured to it.
            agent.SetDestination(player.transform.position);

            #region Petroling

            // Leaving range returns to the current patrol point and skips the stop check below.
            if (getPlayerDistance() > targetRange)
            {
                state = State.PETROLING;
                agent.speed = petrollingSpeed;
                agent.SetDestination(petrollingPoints[currentPoint].transform.position);
                WalkAnimation();
            }

            #endregion

            // Within chaseStopDist plus stoppingDistance the unit halts and aims, e.g. 10 + 0.5 =
            // 10.5.
            else if (agent.enabled && (agent.remainingDistance < (chaseStopDist + agentStoppingDistance)))
            {
                // Halting and entering AIMING hands control to Aiming on the next frame, which
                // resumes the agent if the player moves off.
                agent.Stop();
                agent.speed = 0;
                state = State.AIMING;
                IdleAnimation();

            }
            // Runs on every chase frame, in range or not, so the unit keeps turning toward the
            // player.
            setDirection();
        }

        /// <summary>
        /// Turns the unit toward the player around its vertical axis only: the look rotation keeps
        /// its y and w parts and drops x and z. RotateTowards moves at most Time.deltaTime *
        /// aimingSpeed degrees per frame, so aimingSpeed 1 gives one degree per second.
        /// </summary>
        void setDirection()
        {
            Vector3 direction = player.transform.position - transform.position;
            Quaternion fromRotation = Quaternion.LookRotation(direction);
            Quaternion toRotation = new Quaternion(0, fromRotation.y, 0, fromRotation.w);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, toRotation, Time.deltaTime * aimingSpeed);
        }


        #endregion

        /// <summary>
        /// Straight-line distance, not path length; every state handler relies on it, so player
        /// must be assigned.
        /// </summary>
        float getPlayerDistance()
        {
            return Vector3.Distance(player.transform.position, transform.position);
        }

        void Aiming()
        {
            // With the player outside the stop band the chase resumes; otherwise the next frame fires.
            if (agent.enabled && (getPlayerDistance() > (chaseStopDist + agentStoppingDistance)))
            {
                agent.Resume();
                agent.speed = chaseSpeed;
                state = State.CHASE;
                RunAnimation();
                agent.SetDestination(player.transform.position);

            }
            else
            {
                state = State.FIRE;
            }

            setDirection();
        }

        void Fire()
        {
            // A shot at 10 s with fireRate 1 blocks the next one until after 11 s.
            if (Time.time > nextFireTime)
            {
                Ray ray = new Ray(spawnPoint.transform.position, spawnPoint.transform.forward);
                RaycastHit hit;
                // A shot fires only when a ray from spawnPoint along its forward axis hits some
                // collider within targetRange; a miss returns the unit to AIMING.
                if (Physics.Raycast(ray, out hit, targetRange))
                {
                    Debug.DrawLine(spawnPoint.transform.position, hit.point, Color.green, 1f);
                    if (hit.collider)
                    {
                        ShootAnimation();
                        if (fireSound != null)
                        {
                            audioSource.PlayOneShot(fireSound);
                        }
                        GameObject bullets = Instantiate(bullet, spawnPoint.transform.position, spawnPoint.transform.rotation) as GameObject;

                        currentAmmo = currentAmmo + 1;
                        nextFireTime = Time.time + fireRate;
                        // With ammoSize 3, the third shot brings currentAmmo to 3; the unit
                        // switches to RELOAD and the count resets to 0.
                        if (currentAmmo >= ammoSize)
                        {
                            state = State.RELOAD;
                            // Reload checks this deadline: reloadTime 2 at 30 s ends the reload
                            // after 32 s.
                            reloadEndTime = Time.time + reloadTime;
                            ReloadAnimation();
                            currentAmmo = 0;
                        }
                    }

                }
                else
                {
                    state = State.AIMING;
                    IdleAnimation();
                }
            }
            else if (getPlayerDistance() >= targetRange)
            {
                // Between shots, a player at or beyond targetRange sends the unit back to chasing;
                // a nearer player only keeps it turning.
                state = State.CHASE;
                RunAnimation();
                agent.Resume();
                agent.speed = chaseSpeed;
                agent.SetDestination(player.transform.position);
            }
            else
            {
                setDirection();
            }
        }

        /// <summary>
        /// Keeps aiming while the timer runs. Only a player at or past targetRange + chaseStopDist,
        /// for example 20 + 10 = 30 units, cuts the reload short and returns the unit to patrol.
        /// </summary>
        void Reload()
        {

            setDirection();

            if (Time.time > reloadEndTime)
            {
                state = State.AIMING;
            }
            else if (getPlayerDistance() >= (targetRange + chaseStopDist))
            {
                state = State.PETROLING;
                WalkAnimation();
                agent.Resume();
                agent.speed = petrollingSpeed;
                agent.SetDestination(petrollingPoints[currentPoint].position);
            }
        }

        /// <summary>
        /// Matches the damageHit message that KS_DamageManager sends. Shows the health bar's parent
        /// on the first hit, then sets the fill to the share of health left: 100 health less 25
        /// gives 0.75.
        /// </summary>
        public void damageHit(float dmg)
        {
            if (!life.healthBar.transform.parent.gameObject.activeInHierarchy)
            {
                life.healthBar.transform.parent.gameObject.SetActive(true);
            }
            life.currentHealth -= dmg;
            life.healthBar.fillAmount = life.currentHealth / life.health;
            // The isDead guard keeps a second lethal hit, before the destroy takes effect, from
            // spawning another ragdoll; isDead also ends FSM.
            if (life.currentHealth <= 0 && !life.isDead)
            {
                life.isDead = true;
                audioSource.clip = life.deadSound;
                // Played at this spot, as the object and its AudioSource are destroyed below.
                if (life.deadSound != null)
                    AudioSource.PlayClipAtPoint(life.deadSound, transform.position);
                // The ragdoll is placed at this unit's pose and removed after 8 seconds.
                GameObject ragdoll = Instantiate(life.ragdoll, gameObject.transform.position, gameObject.transform.rotation) as GameObject;
                Destroy(ragdoll, 8);
                Destroy(gameObject);
            }

        }

        #region life
        /// <summary>
        /// Health data grouped so it shows as one serialized block in the Inspector; health is the
        /// maximum used for the bar's fill ratio.
        /// </summary>
        [Serializable]
        public class Life
        {
            public bool isDead;
            public AudioClip deadSound;
            public float health;
            public float currentHealth;
            public Image healthBar;
            public GameObject ragdoll;
        }
        #endregion

        #region  Animations
        /// <summary>
        /// Animator parameter names: Walk, Run, Shoot and Reload are used as bools, and Hit as a
        /// trigger.
        /// </summary>
        public const string _walk = "Walk";
        public const string _run = "Run";
        public const string _hit = "Hit";
        public const string _reload = "Reload";
        public const string _shoot = "Shoot";

        /// <summary>
        /// Each of these helpers sets its own bool and clears the other three, so only the chosen
        /// one stays on; the GetBool check skips the writes when it is already on.
        /// </summary>
        void WalkAnimation()
        {
            if (!anim.GetBool(_walk))
            {
                anim.SetBool(_walk, true);
                anim.SetBool(_run, false);
                anim.SetBool(_shoot, false);
                anim.SetBool(_reload, false);
            }
        }

        void RunAnimation()
        {
            if (!anim.GetBool(_run))
            {
                anim.SetBool(_walk, false);
                anim.SetBool(_run, true);
                anim.SetBool(_shoot, false);
                anim.SetBool(_reload, false);
            }
        }

        void ShootAnimation()
        {
            if (!anim.GetBool(_shoot))
            {
                anim.SetBool(_walk, false);
                anim.SetBool(_run, false);
                anim.SetBool(_shoot, true);
                anim.SetBool(_reload, false);
            }

        }

        void ReloadAnimation()
        {

            if (!anim.GetBool(_reload))
            {
                anim.SetBool(_walk, false);
                anim.SetBool(_run, false);
                anim.SetBool(_shoot, false);
                anim.SetBool(_reload, true);
            }
        }

        void HitAnimation()
        {
            anim.SetTrigger(_hit);
        }

        /// <summary>
        /// Clears only walk and run, and leaves Shoot or Reload as they were.
        /// </summary>
        void IdleAnimation()
        {
            if (anim.GetBool(_run) || anim.GetBool(_walk))
            {
                anim.SetBool(_walk, false);
                anim.SetBool(_run, false);
            }
        }
        #endregion

    }

}
