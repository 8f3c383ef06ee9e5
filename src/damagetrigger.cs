/*
 * Damages the player while it overlaps this trigger and reports each hit up the hierarchy. An
 * optional lifetime removes only this component, not the game object.
 */
using System.Collections;
using UnityEngine;

public class DamageTrigger : MonoBehaviour
{
    public int damage;
    public int flingSpeed;
    public float lifetime;

    public DamageTrigger()
    {
        damage = 1;
        flingSpeed = 15;
    }

    public virtual IEnumerator Start()
    {
        // A lifetime of zero or less, the default, keeps the trigger active indefinitely.
        if (!(lifetime <= 0))
        {
            yield return new WaitForSeconds(lifetime);
            Object.Destroy(this);
        }
    }

    /// <summary>
    /// OnTriggerStay fires every physics step during overlap, so OnHurt repeats each step the
    /// player stays inside.
    /// </summary>
    public virtual void OnTriggerStay(Collider collision)
    {
        if (collision.CompareTag("Player"))
        {
            // OnHurt receives a single array holding damage, flingSpeed and the parent transform
            // in that order, which a receiver must read the same way.
            var args = new UnityScript.Lang.Array();
            args.Add(damage);
            args.Add(flingSpeed);
            args.Add(transform.parent);
            collision.SendMessage("OnHurt", args, SendMessageOptions.DontRequireReceiver);
            SendMessageUpwards("OnHitPlayer", collision.transform, SendMessageOptions.DontRequireReceiver);
        }
    }

    public virtual void Main()
    {
    }
}
