using UnityEngine;

/// <summary>
/// The fuse effect: the two source towers slide together and shrink away, and the merged tower
/// grows in their place. Then the sources and the effect are destroyed.
/// </summary>
public class TowerMerge : MonoBehaviour
{
    private const float Duration = 0.3f;

    private Tower merged;
    private Transform[] sources;
    private Vector3[] starts;
    private float startTime;

    /// <summary>
    /// The sources leave the stage at once (Tower.Destroy keeps their objects for the animation).
    /// A merged tower spawned in the next stage is left alone.
    /// </summary>
    public void Initialise(Tower mergedTower, Tower tower1, Tower tower2, bool nextStage)
    {
        merged = nextStage ? null : mergedTower;
        transform.position = tower1.transform.position;
        sources = new Transform[] { tower1.transform, tower2.transform };
        starts = new Vector3[] { tower1.transform.position, tower2.transform.position };
        tower1.Destroy();
        tower2.Destroy();
        startTime = Time.time;
        Update();
    }

    public void Update()
    {
        if (sources == null)
            return;

        float t = Mathf2.Unlerp(startTime, startTime + Duration, Time.time);
        for (int i = 0; i < sources.Length; ++i)
        {
            if (sources[i] == null)
                continue;

            sources[i].position = Vector3.Lerp(starts[i], transform.position, Easing.PowerIn(0, 1, 2, t));
            sources[i].localScale = Vector3.one * (1 - t);
        }

        if (merged != null)
        {
            merged.transform.localScale = Vector3.one * Easing.PowerOut(0, 1, 2, t);
        }

        if (t >= 1)
        {
            for (int i = 0; i < sources.Length; ++i)
            {
                if (sources[i] != null)
                    Destroy(sources[i].gameObject);
            }
            Destroy(gameObject);
        }
    }
}
