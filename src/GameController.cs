using UnityEngine;

/// <summary>
/// The game's one controller, reached through instance once it wakes; counts head shots.
/// </summary>
public class GameController : MonoBehaviour
{
    public static GameController instance;
    public int headShots;

    void Awake()
    {
        instance = this;
    }

    public void AddHeadShot()
    {
        headShots++;
    }
}
