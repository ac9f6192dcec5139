// Stand-in for the Unity engine's components that the scripts drive: the navigation agent, animator,
// light, audio and renderers. They keep what is set on them; there is no speaker or renderer here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Walks its object in a straight line toward the destination at speed, halting within stoppingDistance,
    /// and turns it to face the way it moves. There is no navigation mesh.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, stoppingDistance;
        Vector3 destination;
        bool stopped;

        public bool hasPath { get; private set; }
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, destination) : 0;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            hasPath = true;
            return true;
        }

        public void Stop() => stopped = true;

        public void Resume() => stopped = false;

        void Update()
        {
            var way = destination - transform.position;
            if (!hasPath || stopped || way.magnitude <= stoppingDistance)
                return;
            transform.position += way.normalized * Math.Min(speed * Time.deltaTime, way.magnitude - stoppingDistance);
            transform.rotation = Quaternion.LookRotation(way);
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public float GetFloat(string name) => parameters.TryGetValue(name, out var value) ? value : 0;
        public bool GetBool(string name) => GetFloat(name) != 0;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value ? 1 : 0;
        public void SetTrigger(string name) => parameters[name] = 1;
    }

    public class Light : Behaviour
    {
        public float intensity = 1;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public void PlayOneShot(AudioClip clip) { }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public class LineRenderer : Component
    {
        readonly Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class SkinnedMeshRenderer : Component { }
}
