/*
 * Runs each script in a scene built component by component and stepped by Engine, then checks
 * positions, states, health and which objects still exist. The constructor empties the shared
 * scene before every test, Make places objects at world positions, and Engine.Run advances time in
 * 0.02 s frames, so the timings in the assertions move in steps of 0.02 s. Builders such as
 * Soldier, Player, Mover, NPC, Zone and Special attach the component sets each test needs.
 * Inactive templates serve as the originals that Instantiate copies. Because the scene and the
 * clock are global, the assembly attribute stops tests from running in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VALSANO.Enemy;
using Type = VALSANO.Enemy.Type;
using Xunit;

// The stand-in's scene is global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each job of the scripts, in a scene built as the editor would and played by the engine's stand-in.
/// </summary>
public class JobTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts from an empty scene with
    /// Time.time back at 0.
    /// </summary>
    public JobTests() => Engine.Clear();

    /// <summary>
    /// The tag is set before the parent. Position is a world point because the parent setter keeps
    /// it.
    /// </summary>
    static GameObject Make(string name, Vector3 position, string tag = "Untagged", Transform parent = null)
    {
        var gameObject = new GameObject(name) { tag = tag };
        gameObject.transform.position = position;
        gameObject.transform.parent = parent;
        return gameObject;
    }

    static Vector3 At(float x, float y, float z) => new Vector3(x, y, z);

    /// <summary>
    /// Copies made by Instantiate carry the template's name followed by (Clone), so this counts the
    /// clones alive in the scene.
    /// </summary>
    static int Count(string name) => Engine.Objects.Count(o => o.name == name);

    [Fact]
    public void FlashLightFadesItsLightByLightMultPerSecond()
    {
        var light = Make("Muzzle", Vector3.zero).AddComponent<Light>();
        light.intensity = 3;
        light.gameObject.AddComponent<FlashLight>().LightMult = 2;
        // A FlashLight with no Light beside it must not throw. Engine.Call does not wrap
        // exceptions, so an exception from its methods would surface through Run and fail the
        // test.
        Make("No light", Vector3.zero).AddComponent<FlashLight>();

        Engine.Run(1);

        // 50 frames at 2 a second, starting from 3: 3 - 2 × 1 = 1, checked to 3 decimal places.
        Assert.Equal(1, light.intensity, 3);
    }

    [Fact]
    public void EnemyBulletFliesAlongItsFacingUntilItHitsAndIsRemovedAfterLifeTime()
    {
        Make("Wall", At(30, 0, 0)).AddComponent<BoxCollider>().size = At(1, 10, 10);
        var bullet = Make("Bullet", Vector3.zero);
        bullet.transform.forward = At(1, 0, 0);
        bullet.AddComponent<Rigidbody>();
        bullet.AddComponent<SphereCollider>().radius = 0.1f;
        // The movement cast skips the bullet's own sphere, because the ray starts inside it.
        bullet.AddComponent<KS_EnemyBullet>().MuzzleVelocity = 100;

        Engine.Run(0.1f);
        // Five frames put the bullet at x = 10, so it travels at MuzzleVelocity, 100 units a
        // second, along its forward (1, 0, 0).
        Assert.Equal(10, bullet.transform.position.x, 2);
        Assert.True(bullet.activeSelf);

        Engine.Run(0.3f);
        // The wall spans x 29.5 to 30.5. The cast stops the bullet's centre on the near face
        // instead of letting it reach x = 40. The sphere now overlaps the wall, which Simulate
        // reports as OnCollisionEnter. The object is inactive but not yet destroyed.
        Assert.Equal(29.5f, bullet.transform.position.x, 2);
        Assert.False(bullet.activeSelf);
        Assert.True(bullet);

        // 2.02 s in all, by which time the inactive bullet must be gone.
        Engine.Run(1.62f);
        Assert.False(bullet);
    }

    [Fact]
    public void RagdollDropsItsBoxColliderThenItsBody()
    {
        var body = Make("Ragdoll", Vector3.zero);
        var box = body.AddComponent<BoxCollider>();
        var control = body.AddComponent<KS_RagdollControl>();
        control.destroy = true;
        control.destroyTime = 3;
        var kept = Make("Kept ragdoll", At(5, 0, 0));
        kept.AddComponent<KS_RagdollControl>();

        // The box must go between 0.9 s and 1.1 s. With destroyTime 3, the body must go between
        // 1.1 s and 3.1 s. A ragdoll whose destroy is left unset stays.
        Engine.Run(0.9f);
        Assert.True(box);
        Engine.Run(0.2f);
        Assert.False(box);
        Assert.True(body);
        Engine.Run(2);
        Assert.False(body);
        Assert.True(kept);
    }

    static KS_AIController Soldier(Vector3 position, GameObject player, State state)
    {
        var enemy = Make("Enemy", position);
        enemy.AddComponent<NavMeshAgent>().stoppingDistance = 0.5f;
        enemy.AddComponent<Animator>();
        enemy.AddComponent<AudioSource>();
        var ai = enemy.AddComponent<KS_AIController>();
        ai.state = state;
        ai.player = player;
        ai.petrollingPoints = new[] { Make("Point A", At(-10, 1, 0)).transform, Make("Point B", At(10, 1, 0)).transform, Make("Point C", At(0, 1, -10)).transform };
        // A child of the unit, one unit ahead of its start on z.
        ai.spawnPoint = Make("Spawn point", position + At(0, 0, 1), parent: enemy.transform).transform;
        ai.bullet = Make("Bullet", Vector3.zero);
        ai.bullet.AddComponent<Rigidbody>();
        ai.bullet.AddComponent<SphereCollider>().radius = 0.1f;
        // LifeTime 20 keeps every fired clone in the scene for the whole test, so the count of
        // Bullet(Clone) objects only grows.
        ai.bullet.AddComponent<KS_EnemyBullet>().LifeTime = 20;
        // The bullet template, the health canvas and the ragdoll template all start inactive, so
        // the engine wakes none of them.
        ai.bullet.SetActive(false);
        ai.life = new KS_AIController.Life { health = 100, currentHealth = 100 };
        var bar = Make("Health bar", position, parent: Make("Canvas", position, parent: enemy.transform).transform);
        bar.transform.parent.gameObject.SetActive(false);
        ai.life.healthBar = bar.AddComponent<Image>();
        ai.life.ragdoll = Make("Ragdoll", Vector3.zero);
        ai.life.ragdoll.SetActive(false);
        return ai;
    }

    static GameObject Player(Vector3 position)
    {
        // Tagged Player, with a sphere collider so physics can report contacts with it.
        var player = Make("Player", position, "Player");
        player.AddComponent<SphereCollider>();
        return player;
    }

    [Fact]
    public void DamageManagerPassesBodyAndHeadHitsToTheAIController()
    {
        var ai = Soldier(Vector3.zero, Player(At(0, 0, 50)), State.NONE);
        var body = Make("Body", Vector3.zero, parent: ai.transform).AddComponent<KS_DamageManager>();
        var head = Make("Head", Vector3.zero, "Head", ai.transform).AddComponent<KS_DamageManager>();
        body.damageGameObject = head.damageGameObject = ai.gameObject;
        // One frame wakes and starts every component before any damage is applied, because Awake
        // waits for a Step.
        Engine.Run(0.02f);

        body.ApplyDamage(25, Vector3.forward, Vector3.zero, null, true, false);
        // 25 of 100 taken leaves 75, and the bar's fillAmount becomes 75 / 100 = 0.75.
        Assert.Equal(75, ai.life.currentHealth);
        Assert.Equal(0.75f, ai.life.healthBar.fillAmount);
        Assert.True(ai.life.healthBar.transform.parent.gameObject.activeSelf);

        // The head zone takes headShotDamage whatever damage is passed, which must bring 75 to
        // zero or below.
        head.ApplyDamage(1, Vector3.forward, Vector3.zero, null, true, false);
        Assert.Equal(75 - KS_DamageManager.headShotDamage, ai.life.currentHealth);
        Assert.True(ai.life.isDead);
        // The unit is destroyed at the end of the next frame, and exactly one ragdoll copy is
        // made.
        Engine.Run(0.02f);
        Assert.False(ai.gameObject);
        Assert.Equal(1, Count("Ragdoll(Clone)"));

        // Output is captured only around the call and restored before the assertion. This lets the
        // test check the message printed by a KS_DamageManager that has no damageGameObject.
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Make("Loose", Vector3.zero).AddComponent<KS_DamageManager>().ApplyDamage(25, Vector3.forward, Vector3.zero, null, true, false);
        Console.SetOut(console);
        Assert.Contains("Damage gamobject reference missing", output.ToString());
    }

    [Fact]
    public void AIControllerChasesAimsFiresAmmoSizeShotsReloadsAndFiresAgain()
    {
        var player = Player(At(0, 1, 20));
        var ai = Soldier(At(0, 1, 0), player, State.IDLE);
        ai.targetRange = 25;
        ai.chaseSpeed = 10;
        ai.aimingSpeed = 90;
        ai.fireRate = 0.5f;
        ai.reloadTime = 1;
        Engine.Run(0.5f);
        // The player is moved to 10 off on x and 22 along z after the unit has had half a second
        // to set off.
        player.transform.position = At(10, 1, 22);

        var shots = new List<float>();
        // The ten-second cap ends the loop if fewer than four shots come.
        while (shots.Count < 4 && Time.time < 10)
        {
            Engine.Run(Time.deltaTime);
            if (Count("Bullet(Clone)") > shots.Count)
            {
                shots.Add(Time.time);
                // The third shot leaves the unit in RELOAD, and every other shot leaves it in
                // FIRE.
                Assert.Equal(shots.Count == 3 ? State.RELOAD : State.FIRE, ai.state);
            }
        }

        // The chase must stop 10 to 10.6 units from the player.
        Assert.InRange(Vector3.Distance(ai.transform.position, player.transform.position), 10, 10.6f);
        Assert.Equal(4, shots.Count);
        // fireRate 0.5 spaces the first three shots, and reloadTime 1 delays the fourth. The upper
        // bounds allow a few 0.02 s frames of lag.
        Assert.InRange(shots[1] - shots[0], 0.5f, 0.55f);
        Assert.InRange(shots[2] - shots[1], 0.5f, 0.55f);
        Assert.InRange(shots[3] - shots[2], 1, 1.1f);
        Engine.Run(0.1f);
        // Every fired clone must be inactive 0.1 s after the fourth shot, even though it is still
        // alive.
        Assert.All(Engine.Objects.Where(o => o.name == "Bullet(Clone)"), b => Assert.False(b.activeSelf));

        // A player who steps back within targetRange is chased again once the unit aims.
        player.transform.position = At(10, 1, 35);
        Engine.Run(4);
        Assert.InRange(Vector3.Distance(ai.transform.position, player.transform.position), 10, 10.6f);
    }

    [Fact]
    public void AIControllerWalksItsPatrolPointsInTurnWhileThePlayerIsOutOfRange()
    {
        // targetRange 1 keeps the player, 10 units away, out of range for the whole loop.
        var ai = Soldier(At(0, 1, 0), Player(At(0, 1, 10)), State.PETROLING);
        ai.targetRange = 1;
        ai.petrollingSpeed = 10;

        var visits = new List<int>();
        while (visits.Count < 4 && Time.time < 20)
        {
            Engine.Run(Time.deltaTime);
            // LastOrDefault gives 0 on an empty list, so the starting point 0 is never recorded
            // and the first entry is the first change.
            if (visits.LastOrDefault() != ai.currentPoint)
                visits.Add(ai.currentPoint);
        }

        // A, B and C are indexes 0, 1 and 2. After C the unit wraps back to A, then goes on to B.
        Assert.Equal(new[] { 1, 2, 0, 1 }, visits);
        Assert.Equal(State.PETROLING, ai.state);

        // A chase that loses the player returns to patrol, though the patrol point is within chaseStopDist.
        var chaser = Soldier(At(0, 1, 0), Player(At(0, 1, 50)), State.CHASE);
        chaser.targetRange = 20;
        // Point B at (10, 1, 0) is 10 units from the chaser, while the player is 50 away, beyond
        // targetRange 20. PETROLING must follow within five frames.
        chaser.currentPoint = 1;
        Engine.Run(0.1f);
        Assert.Equal(State.PETROLING, chaser.state);
    }

    static GameObject Mover(string name, string tag, Vector3 position, Vector3 velocity)
    {
        // A sphere plus a rigidbody, so Simulate moves it by its velocity and reports its
        // contacts.
        var mover = Make(name, position, tag);
        mover.AddComponent<SphereCollider>();
        mover.AddComponent<Rigidbody>().velocity = velocity;
        return mover;
    }

    static ShipEnemy NPC(string name, Vector3 position, Vector3 velocity)
    {
        var npc = Mover(name, "NPC", position, velocity);
        var ship = npc.AddComponent<ShipEnemy>();
        // The NPC's own HitPoint points at its ShipEnemy.
        npc.AddComponent<HitPoint>()._Parent = ship;
        return ship;
    }

    static HitPoint Zone(ShipEnemy parent, string tag = "Untagged")
    {
        // A trigger sphere child at its parent's position. Contacts with it arrive as
        // OnTriggerEnter, and the movement cast passes through it.
        var zone = Make("Zone", parent.transform.position, tag, parent.transform).AddComponent<HitPoint>();
        zone.gameObject.AddComponent<SphereCollider>().isTrigger = true;
        zone._Parent = parent;
        return zone;
    }

    [Fact]
    public void HitPointDetectsThePlayerThenAlertsNPCsThatEnterWhenAllowed()
    {
        var ship = Make("Ship", Vector3.zero).AddComponent<ShipEnemy>();
        Zone(ship).doDetect(5, true, true);
        // The early NPC moves along x at 10 a second and reaches x = 0 at 1 s, as the ship alerts.
        // It must stay unalerted.
        var early = NPC("Early NPC", At(-10, 0, 0), At(10, 0, 0));
        // The player moves down z at 10 a second from z = 12. It is at z = 7 at 0.5 s and at z = 2
        // at 1 s, when the ship must be alert.
        Mover("Player", "Player", At(0, 0, 12), At(0, 0, -10));
        // The late NPC and the player start 32 apart on z and close at 20 units a second, so they
        // meet around 1.55 s, before the check at 1.6 s.
        var late = NPC("Late NPC", At(0, 0, -20), At(0, 0, 10));
        var quiet = Make("Quiet ship", At(50, 0, 0)).AddComponent<ShipEnemy>();
        // The second setup sits 50 off on x so it never touches the first, and it differs only in
        // doDetect's third argument. With false, its ship still alerts but the NPC that enters
        // later does not.
        Zone(quiet).doDetect(5, true, false);
        Mover("Player", "Player", At(50, 0, 12), At(0, 0, -10));
        var unalerted = NPC("Unalerted NPC", At(50, 0, -20), At(0, 0, 10));

        Engine.Run(0.5f);
        Assert.False(ship.statusAlert());
        Engine.Run(0.5f);
        Assert.True(ship.statusAlert());
        Assert.False(early.statusAlert());
        Assert.False(late.statusAlert());
        Engine.Run(0.6f);
        Assert.True(late.statusAlert());
        Assert.True(quiet.statusAlert());
        Assert.False(unalerted.statusAlert());
    }

    [Fact]
    public void HitPointPassesDamageToItsShipEnemyAndCountsHeadShots()
    {
        var controller = Make("Game controller", Vector3.zero).AddComponent<GameController>();
        var ship = Make("Ship", Vector3.zero).AddComponent<ShipEnemy>();
        var body = Zone(ship);
        var head = Zone(ship, "Head");
        head.Damage = 40;
        // One frame wakes GameController, so instance is set before any head shot.
        Engine.Run(0.02f);

        body.ApplyDamage(10, false);
        Assert.Equal(90, ship.health);
        head.ApplyDamage(10, false);
        // The drop is 40, the head zone's Damage, not the 10 passed: 90 - 40 = 50. The head shot
        // is counted once.
        Assert.Equal(50, ship.health);
        Assert.Equal(1, controller.headShots);
        body.ApplyDamage(true);
        // The grenade overload takes 25: 50 - 25 = 25.
        Assert.Equal(25, ship.health);
        body.isBombDie = true;
        // With isBombDie set, non-grenade damage leaves health at 25.
        body.ApplyDamage(10, false);
        Assert.Equal(25, ship.health);

        // A second grenade call must bring health to zero or below. ShipEnemy.getDamage then calls
        // Destroy, which the engine carries out at the end of the next frame.
        body.ApplyDamage(true);
        Engine.Run(0.02f);
        Assert.False(ship);
    }

    static SpecialEnemy Special(Type type, Vector3 position, Transform carrier = null)
    {
        // Named after its type. When a carrier is given, the unit starts as its child.
        var soldier = Make(type + "", position, parent: carrier);
        soldier.AddComponent<NavMeshAgent>();
        soldier.AddComponent<Animator>();
        soldier.AddComponent<AudioSource>();
        soldier.AddComponent<ShipEnemy>();
        var special = soldier.AddComponent<SpecialEnemy>();
        special.type = type;
        special.fallingSpeed = 2;
        special.rayStartPoint = Make("Feet", position, parent: soldier.transform);
        special.rayStartPoint.transform.forward = Vector3.down;
        special.handRifle = Make("Hand rifle", position, parent: soldier.transform);
        special.backHangRifle = Make("Back rifle", position, parent: soldier.transform);
        special.parachuteAnim = Make("Parachute", position, parent: soldier.transform).AddComponent<Animator>();
        special.ropeLine = Make("Rope", position, parent: soldier.transform).AddComponent<LineRenderer>();
        special.ropeLine.gameObject.SetActive(false);
        special.ropeHandPoint = Make("Hand", position + At(0, 1, 0), parent: soldier.transform).transform;
        // The carrier, or null for a unit without one.
        special.ropeJumpPoint = carrier;
        return special;
    }

    static void AssertOnGround(SpecialEnemy special, bool onGround)
    {
        // On the ground means the rifle is in hand, the back rifle is hidden and the navigation
        // agent is enabled.
        Assert.Equal(onGround, special.handRifle.activeSelf);
        Assert.Equal(!onGround, special.backHangRifle.activeSelf);
        Assert.Equal(onGround, special.agent.enabled);
    }

    [Fact]
    public void SpecialEnemiesStartOnTheGroundOrDescendAndLand()
    {
        // Top face at y = 0.
        Make("Ground", At(0, -0.5f, 0), "Dirt").AddComponent<BoxCollider>().size = At(100, 1, 100);
        var soldier = Special(Type.Soldier, At(-5, 0, 0));
        var diver = Special(Type.SkyDiver, At(0, 3, 0));
        var helicopter = Make("Helicopter", At(5, 3, 0));
        var commando = Special(Type.Commando, At(5, 3, 0), helicopter.transform);

        Engine.Run(0.5f);
        AssertOnGround(soldier, true);
        Assert.True(soldier._enemy.enabled);
        Assert.False(soldier.parachuteAnim.gameObject.activeSelf);
        // SoldierType holds the Type's value: Soldier 0, SkyDiver 1, Commando 2.
        Assert.Equal(1, diver.anim.GetFloat("SoldierType"));
        AssertOnGround(diver, false);
        Assert.False(diver._enemy.enabled);
        Assert.True(diver.parachuteAnim.gameObject.activeSelf);
        // From y = 3 at fallingSpeed 2 a second: 3 - 2 × 0.5 = 2.
        Assert.Equal(2, diver.transform.position.y, 2);
        AssertOnGround(commando, false);
        Assert.True(commando.ropeLine.gameObject.activeSelf);
        // The rope runs from the helicopter to the hand point.
        Assert.Equal(helicopter.transform.position, commando.ropeLine.GetPosition(0));
        Assert.Equal(commando.ropeHandPoint.position.y, commando.ropeLine.GetPosition(1).y, 2);

        Engine.Run(1);
        AssertOnGround(diver, true);
        Assert.True(diver._enemy.enabled);
        // Falling on at the same speed, the diver would reach y = 0.5 at 1.25 s. It must have
        // stopped between 0.4 and 0.5.
        Assert.InRange(diver.transform.position.y, 0.4f, 0.5f);
        AssertOnGround(commando, true);
        // Once landed, the commando is detached from the helicopter, but _enemy stays off until
        // later.
        Assert.Null(commando.transform.parent);
        Assert.False(commando._enemy.enabled);

        Engine.Run(1);
        // By 2.5 s, _enemy is on and the rope is hidden.
        Assert.True(commando._enemy.enabled);
        Assert.False(commando.ropeLine.gameObject.activeSelf);
        Assert.InRange(commando.transform.position.y, 0.4f, 0.5f);
    }
}
