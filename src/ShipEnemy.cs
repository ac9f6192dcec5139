using UnityEngine;

/// <summary>
/// Enemy behind the HitPoint zones: holds its alert state and health, and dies once at zero or below.
/// </summary>
public class ShipEnemy : MonoBehaviour
{
    public float health = 100f;
    private bool isAlert;
    private bool isDead;

    public void CanAlert(bool value)
    {
        isAlert = value;
    }

    public bool statusAlert()
    {
        return isAlert;
    }

    public void getDamage(float damage, Rigidbody zone, bool isGrenade)
    {
        health -= damage;
        if (health <= 0 && !isDead)
        {
            isDead = true;
            Destroy(gameObject);
        }
    }
}
