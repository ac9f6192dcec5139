/*
 * Relays sightings and hits from one collider of an enemy body to its ShipEnemy parent. doDetect
 * sizes and switches the trigger SphereCollider. When the Player enters it, the parent is alerted.
 * Once the parent is alerted, the alert spreads to NPC colliders whose parents are not yet
 * alerted. Both ApplyDamage overloads pass damage and this body's Rigidbody to the parent.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

public class HitPoint : MonoBehaviour
{
    public ShipEnemy _Parent;
	public float Damage = 25f;

    private bool canDetectPlayer;
    private bool canAllowAlert;
    private bool canAlertOthers;
    public bool isBombDie;

    void OnTriggerEnter(Collider Coll)
    {
        // When doDetect has allowed it, any trigger entry turns propagation on; alertOthers can
        // also set or clear it directly.
        if (canAllowAlert)
            canAlertOthers = true;

        if (canDetectPlayer && Coll.tag == "Player")
        {
            _Parent.CanAlert(true);
        }
        else if (_Parent.statusAlert() && canAlertOthers)
        {
            // The NPC must carry its own HitPoint, and checking its parent's alert status first
            // keeps an already alerted unit from being alerted again.
            if (Coll.tag == "NPC" && !Coll.gameObject.GetComponent<HitPoint>()._Parent.statusAlert())
            {
                Coll.gameObject.GetComponent<HitPoint>()._Parent.CanAlert(true);
            }
        }

    }

    public void doDetect(float radius, bool value, bool alertOthers)
    {
        canDetectPlayer = value;
        canAllowAlert = alertOthers;
        GetComponent<SphereCollider>().radius = radius;
        GetComponent<SphereCollider>().enabled = value;
    }

    public void alertOthers(bool value)
    {
        canAlertOthers = value;
    }
    public void ApplyDamage(bool isGrenade)
    {
        _Parent.getDamage(Damage, GetComponent<Rigidbody>(), isGrenade);
    }

    /// <summary>
    /// Unlike the one-argument overload, this one does nothing once isBombDie is set; head-tagged
    /// colliders send their own Damage instead of the weapon's and count a head shot.
    /// </summary>
    public void ApplyDamage(float _weaponDamage, bool isGrenade)
    {
        if (isBombDie)
            return;
        if (gameObject.tag.Equals("Head"))
            {
                _Parent.getDamage(Damage, GetComponent<Rigidbody>(), isGrenade);
                if (GameController.instance)
                    GameController.instance.AddHeadShot();
            }
            else
            {
              _Parent.getDamage(_weaponDamage, GetComponent<Rigidbody>(), isGrenade);
            }
    }
}
