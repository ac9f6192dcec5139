// Plays the host's part: builds one scene as the editor would, sets the fields as the Inspector
// would, and runs it with the engine's stand-in, printing one line a second.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VALSANO.Enemy;

static class Program
{
    /// <summary>
    /// The parent is set after the position, and the parent setter keeps the world position, so
    /// position is a world point. For the spawn point, (0, 1, 1) under the enemy at (0, 1, 0) ends
    /// up with a local offset of (0, 0, 1).
    /// </summary>
    static GameObject Make(string name, Vector3 position, Transform parent = null, string tag = "Untagged")
    {
        var gameObject = new GameObject(name) { tag = tag };
        gameObject.transform.position = position;
        gameObject.transform.parent = parent;
        return gameObject;
    }

    static void Main()
    {
        // A 100 by 1 by 100 box centred half a unit down, so its top face lies at y = 0.
        var ground = Make("Ground", new Vector3(0, -0.5f, 0), tag: "Dirt");
        ground.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
        var player = Make("Player", new Vector3(0, 1, 25), tag: "Player");
        player.AddComponent<SphereCollider>();

        // Template for the enemy's shots. It is inactive, so the engine never wakes or moves it.
        // Each copy made by Instantiate is a new, active object named Bullet(Clone), because Clone
        // does not carry over activeSelf.
        var bullet = Make("Bullet", Vector3.zero);
        bullet.AddComponent<Rigidbody>();
        bullet.AddComponent<SphereCollider>().radius = 0.1f;
        bullet.AddComponent<KS_EnemyBullet>();
        bullet.SetActive(false);
        // A second inactive template, for the ragdoll. Clone copies field values, so its copies
        // also start with destroy set.
        var ragdoll = Make("Ragdoll", Vector3.zero);
        ragdoll.AddComponent<KS_RagdollControl>().destroy = true;
        ragdoll.AddComponent<RagdolSettings>();
        ragdoll.AddComponent<BoxCollider>();
        ragdoll.SetActive(false);

        var enemy = Make("Enemy", new Vector3(0, 1, 0));
        enemy.AddComponent<NavMeshAgent>().stoppingDistance = 0.5f;
        enemy.AddComponent<Animator>();
        enemy.AddComponent<AudioSource>();
        var ai = enemy.AddComponent<KS_AIController>();
        ai.state = State.PETROLING;
        ai.player = player;
        // Two patrol points 20 apart on x, one on each side of the enemy's start.
        ai.petrollingPoints = new[] { Make("Point A", new Vector3(-10, 1, 0)).transform, Make("Point B", new Vector3(10, 1, 0)).transform };
        ai.targetRange = 20;
        ai.aimingSpeed = 90;
        ai.bullet = bullet;
        // Parented to the enemy, so it moves with the unit.
        ai.spawnPoint = Make("Spawn point", new Vector3(0, 1, 1), enemy.transform).transform;
        ai.fireRate = 0.5f;
        ai.reloadTime = 1.5f;
        var healthBar = Make("Health bar", new Vector3(0, 3, 0), Make("Health canvas", new Vector3(0, 3, 0), enemy.transform).transform);
        // The canvas starts inactive, which makes the bar inactive in the hierarchy as well.
        // JobTests expects damage to switch it on.
        healthBar.transform.parent.gameObject.SetActive(false);
        ai.life = new KS_AIController.Life { health = 100, currentHealth = 100, healthBar = healthBar.AddComponent<Image>(), ragdoll = ragdoll };

        // The muzzle light hangs under the spawn point and starts at intensity 12. JobTests
        // expects FlashLight to take LightMult off the intensity every second.
        var muzzle = Make("Muzzle light", new Vector3(0, 1, 1), ai.spawnPoint).AddComponent<Light>();
        muzzle.intensity = 12;
        muzzle.gameObject.AddComponent<FlashLight>().LightMult = 1;

        // Starts 12 units above the ground with fallingSpeed 2. Its Feet child is turned to face
        // straight down.
        var diver = Make("Sky diver", new Vector3(15, 12, 15));
        diver.AddComponent<NavMeshAgent>();
        diver.AddComponent<Animator>();
        diver.AddComponent<AudioSource>();
        var ship = diver.AddComponent<ShipEnemy>();
        var special = diver.AddComponent<SpecialEnemy>();
        special.type = VALSANO.Enemy.Type.SkyDiver;
        special.fallingSpeed = 2;
        special.rayStartPoint = Make("Feet", diver.transform.position, diver.transform);
        special.rayStartPoint.transform.forward = Vector3.down;
        special.parachuteAnim = Make("Parachute", diver.transform.position, diver.transform).AddComponent<Animator>();
        special.handRifle = Make("Hand rifle", diver.transform.position, diver.transform);
        special.backHangRifle = Make("Back rifle", diver.transform.position, diver.transform);

        // Engine.Objects lists only live objects. Keeping a set of every clone seen counts each
        // shot once, even after its clone is removed.
        var shots = new HashSet<GameObject>();
        // 500 frames of 0.02 s make 10 seconds. A line every 50 frames gives one line a second, at
        // Time.time 1 to 10.
        for (int frame = 1; frame <= 500; frame++)
        {
            // Run rounds deltaTime / deltaTime to exactly one frame per call.
            Engine.Run(Time.deltaTime);
            shots.UnionWith(Engine.Objects.Where(o => o.name == "Bullet(Clone)"));
            if (frame % 50 == 0)
                Console.WriteLine($"{Time.time,4:F0} s | enemy {ai.state,-9} at {enemy.transform.position} shots fired {shots.Count}"
                    + $" | muzzle light {muzzle.intensity:F1} | sky diver height {diver.transform.position.y:F2} ShipEnemy on: {ship.enabled}");
        }
    }
}
