/// <summary>
/// Sends OnSensedBullet to parent objects when an object tagged "Shot" enters this trigger, passing
/// the shot's transform and isVertical.
/// </summary>
[System.Serializable]
public class MoleSenseBullet : UnityEngine.MonoBehaviour
{
    public bool isVertical = false;

    public virtual void OnTriggerEnter(UnityEngine.Collider collision)
    {
        if (collision.CompareTag("Shot"))
        {
            var a = new UnityScript.Lang.Array(2);
            a[0] = collision.transform;
            a[1] = isVertical;
            this.SendMessageUpwards("OnSensedBullet", a);
        }
    }

    public virtual void Main()
    {
    }
}
