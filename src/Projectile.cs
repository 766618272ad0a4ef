using UnityEngine;

/// <summary>
/// A projectile is a basic object that damages whatever it hits,
/// and is destroyed when it hits something.
/// </summary>
public class Projectile : MonoBehaviour
{
    public Tower Source;
    public Grunt Target;
    public float Speed = 10;
    public float Interval = 1;
    public float Damage = 1;

    public void Update()
    {
        // Move before testing, so the hit lands on the frame the projectile passes the target.
        transform.position += transform.forward * (Speed * Time.deltaTime);
        // A dot product of 0 or less means the target is level with or behind the projectile. A
        // vanished target ends the projectile with no damage.
        if (Target == null || Vector3.Dot(transform.forward, Target.transform.position - transform.position) <= 0)
        {
            if (Target != null)
                Target.Damage(Source, Damage);
            Destroy(this.gameObject);
        }
    }
}
