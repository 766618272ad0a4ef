/*
 * Pulls an object into a TowerBlackHole in a spiral. Each frame its distance in the hole's local
 * XY plane, minus MinDist, is eased toward zero while its angle turns at a third of the hole's
 * TurnSpeed. As it nears the centre it is shrunk, stretched and moved along local Z. It plays the
 * hole's consume sound once, then destroys itself and notifies the hole when the eased distance
 * reaches zero.
 */
using UnityEngine;

public class BlackHoleEntity : MonoBehaviour
{
    public TowerBlackHole BlackHole;

    private bool hasPlayedSuckSound = false;

    public float FallSpeed = 5;
    public float FallPower = 0.5f;

    private const float MinDist = 0.3f;

    public void Start()
    {
        Update();
    }

    public void Update()
    {
        var terrainSpaceD = BlackHole.transform.InverseTransformPoint(transform.position);
        var terrainSpaceP = terrainSpaceD.XY();
        var dist = terrainSpaceP.magnitude - MinDist;
        dist = Easing.PowerEase(dist, 0, FallPower, FallSpeed * Time.deltaTime, 0);
        var realDist = Mathf.Pow(dist, 1 / FallPower) / FallSpeed;
        // Atan2(x, y) measures the angle from local +Y, which matches the Sin/Cos rebuild below.
        var angle = Mathf.Atan2(terrainSpaceP.x, terrainSpaceP.y);
        angle += Mathf.Deg2Rad * BlackHole.TurnSpeed * Time.deltaTime / 3;
        terrainSpaceP = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)) * (dist + MinDist);
        transform.position = BlackHole.transform.TransformPoint(terrainSpaceP.Z(Easing.PowerIn(-0.2f, 0.1f, 5, Mathf2.Unlerp(MinDist, 0, realDist))));
        transform.LookAt(BlackHole.transform.TransformPoint(new Vector3(0, 0, 0.4f)));

        float scale = Easing.PowerInOut(0, 1, 2, Mathf2.Unlerp(0.9f, 0.15f, realDist)) * Easing.PowerIn(1, 0.1f, 4, Mathf2.Unlerp(MinDist, 0, realDist));
        var stretch = 1 / Easing.PowerIn(1, 0.5f, 2, Mathf2.Unlerp(0.4f, 0, realDist));
        transform.localScale = new Vector3(1, 1, stretch) * scale;

        if (realDist < MinDist && !hasPlayedSuckSound)
        {
            hasPlayedSuckSound = true;
            if (BlackHole.Sound_PlanetConsume != null)
            {
                BlackHole.Sound_PlanetConsume.Play();
            }
        }

        if (dist <= 0)
        {
            Destroy(gameObject);
            // Destroy is deferred to the end of the frame, so NotifyDeath still receives a live
            // object.
            BlackHole.NotifyDeath(this);
        }
    }
}
