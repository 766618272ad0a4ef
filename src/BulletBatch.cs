using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Many small bullets moved and drawn together: one quad each, in one mesh on this object's
/// MeshFilter. A bullet flies straight from its spawn time until its duration is over.
/// </summary>
public class BulletBatch : MonoBehaviour
{
    private const float Duration = 1;

    private struct Bullet
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public float Size;
        public float Time;
        public float Duration;
    }

    private List<Bullet> bullets = new List<Bullet>();
    private List<Vector3> vertices = new List<Vector3>();
    private List<int> indices = new List<int>();

    /// <summary>
    /// time is the game time the bullet left position. A negative duration takes Duration.
    /// </summary>
    public void AddItem(Vector3 position, Vector3 velocity, float size, float time, float duration)
    {
        bullets.Add(new Bullet
        {
            Position = position,
            Velocity = velocity,
            Size = size,
            Time = time,
            Duration = duration >= 0 ? duration : Duration,
        });
    }

    public void LateUpdate()
    {
        vertices.Clear();
        indices.Clear();
        for (int i = 0; i < bullets.Count; i++)
        {
            var bullet = bullets[i];
            float age = Time.time - bullet.Time;
            if (age > bullet.Duration)
            {
                // i-- so the bullet that shifts into this slot isn't skipped.
                bullets.RemoveAt(i--);
                continue;
            }

            // A quad along the flight direction, size wide and twice as long.
            var pos = transform.InverseTransformPoint(bullet.Position + bullet.Velocity * Mathf.Max(age, 0));
            var forth = transform.InverseTransformDirection(bullet.Velocity).normalized * bullet.Size;
            var side = Vector3.Cross(forth, Vector3.up).normalized * bullet.Size * 0.5f;
            int off = vertices.Count;
            vertices.Add(pos - side);
            vertices.Add(pos + side);
            vertices.Add(pos - forth * 2 - side);
            vertices.Add(pos - forth * 2 + side);
            for (int j = 0; j < TELaser._segInds.Length; j++)
                indices.Add(TELaser._segInds[j] + off);
        }

        var filter = GetComponent<MeshFilter>();
        if (filter == null)
            return;

        if (filter.sharedMesh == null)
        {
            filter.sharedMesh = new Mesh() { name = "Bullets" };
            filter.sharedMesh.MarkDynamic();
        }

        var mesh = filter.sharedMesh;
        mesh.Clear();
        mesh.vertices = vertices.ToArray();
        mesh.triangles = indices.ToArray();
    }
}
