using UnityEngine;

/// <summary>
/// Only holds the body's SkinnedMeshRenderer; Start and Update do nothing.
/// </summary>
public class RagdolSettings : MonoBehaviour
{

    public SkinnedMeshRenderer bodyMesh;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame


    void Update()
    {

    }


}
