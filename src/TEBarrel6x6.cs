/*
 * When triggered, fires a grid of bullets one row at a time. Each Update releases the rows now
 * due, emitting one particle and one bullet at every grid point, and plays the shoot audio once
 * per row.
 */
using UnityEngine;

public class TEBarrel6x6 : TEffect
{
    public Vector2 Size = Vector2.one;
    public Point2 Count = new Point2(6, 6);
    public ParticleSystem Particles;
    public BulletBatch Bullets;
    public float BulletSpeed = 20;
    public float BulletSize = 0.1f;
    public float RowInterval = 0.1f;

    private float triggerTime;
    private int oldR;

    public static float _Time
    {
        get
        {
            return Time.time;
        }
    }

    public float TimeSinceTrigger
    {
        get
        {
            return _Time - triggerTime;
        }
    }

    public bool IsTriggered
    {
        get
        {
            // triggerTime starts at 0, so a trigger at time 0 or earlier does not count as
            // triggered.
            return this.triggerTime > 0;
        }
    }

    public override void Trigger(float time)
    {
        if (time < 0)
            time = _Time;

        // A trigger more than 0.5 s from the previous one restarts the volley at row 0; a closer
        // retrigger only moves the start time and keeps the rows already fired.
        if (Mathf.Abs(triggerTime - time) > 0.5f)
            oldR = 0;

        triggerTime = time;

        base.Trigger(time);
    }

    public void Update()
    {
        if (IsTriggered)
        {
            // Example: with RowInterval 0.1, after 0.25 s ceil(2.5) gives 3 rows due.
            int r = Mathf.Clamp(Mathf.CeilToInt(TimeSinceTrigger / RowInterval), 0, Count.Y);

            for (int x = oldR; x < r; x++)
            {
                for (int y = 0; y < Count.X; y++)
                {
                    // x is the row and y the column, so the grid point is passed as (column, row).
                    var pos = GetLocalPosition(new Point2(y, x));
                    if (Particles != null)
                    {
                        Particles.transform.position = transform.TransformPoint(pos);
                        Particles.transform.rotation = transform.rotation;
                        Particles.Emit(1);
                    }
                    if (Bullets != null)
                        Bullets.AddItem(transform.TransformPoint(pos),
                                        transform.forward * BulletSpeed, 
                                        BulletSize,
                                        triggerTime + x * RowInterval,
                                        -1);
                }

                if (ShootAudio != null)
                    ShootAudio.Play(transform.position);
            }

            oldR = Mathf.Max(oldR, r);
        }
    }

    /// <summary>
    /// Normalizes each index to 0..1, centers it and scales it by Size, with y flipped so that row
    /// 0 is on top. Example: with Count 6 and Size 1, index 0 maps to -0.5 and index 5 to 0.5; a
    /// count of 1 puts its single point at -0.5*Size.
    /// </summary>
    private Vector3 GetLocalPosition(Point2 item)
    {
        var pos = new Vector3(item.X, item.Y, 0);
        if (Count.X > 1)
            pos.x /= (Count.X - 1);
        if (Count.Y > 1)
            pos.y /= Count.Y - 1;
        pos.x = (pos.x - 0.5f) * Size.x;
        pos.y = -(pos.y - 0.5f) * Size.y;
        return pos;
    }

    public void OnDrawGizmosSelected()
    {
        using (new GizmosExt.GizmosMatrix(transform.localToWorldMatrix))
        {
            for (int y = 0; y < Count.Y; y++)
            for (int x = 0; x < Count.X; x++)
            {
                var pos = GetLocalPosition(new Point2(x, y));
                Gizmos.DrawWireSphere(pos, 0.02f);
            }
        }
    }
}
