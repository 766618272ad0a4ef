using UnityEngine;

/// <summary>
/// Pops a newly given tower into its slot: it grows from nothing over the duration, then the effect
/// removes itself.
/// </summary>
public class TowerReveal : MonoBehaviour
{
    private Tower tower;
    private float startTime;
    private float duration;

    public void Initialise(Tower t, TowerSlot s, float d)
    {
        tower = t;
        duration = d;
        startTime = Time.time;
        transform.position = s != null ? s.transform.position : t.transform.position;
        Update();
    }

    public void Update()
    {
        float f = Mathf2.Unlerp(startTime, startTime + duration, Time.time);
        if (tower != null)
        {
            tower.transform.localScale = Vector3.one * Easing.BackEase(0, 1, 2, f);
        }

        if (f >= 1)
        {
            Destroy(gameObject);
        }
    }
}
