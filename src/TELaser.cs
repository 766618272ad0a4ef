using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// A "laser" effect: plays an effect that starts in the shape of a sphere
/// pointed at the target, and moves on a straight line to the target,
/// damaging it when it arrives (handled by the tower), and then disappears.
/// </summary>
public class TELaser : TEffect, ITE_Target
{
    public Transform[] Visuals;
    public float BeamWidthInitial = 0.2f;
    public float BeamWidthSustained = 0.2f;
    public float BeamWidthFadeInL = 10;
    public float BeamSpiralLength = 6;
    public float BeamSpiralRotateRate = -40;
    /// <summary> The prep time: the effect is initialized.</summary>
    public float PrepTime = -1;
    /// <summary> The energy storage time. The effect utilizes
    /// a sine easing function.</summary>
    public float ShootTime = 1;
    /// <summary> The time the effect ends. The effect utilizes a
    /// powerOut easing function.</summary>
    public float DownTime = 1.2f;
    /// <summary>
    /// The amount of deviation during the shooting state.
    /// </summary>
    public float TargetVariance = 0.2f;
    /// <summary>
    /// The rate at which the laser keeps extending at the tail end.
    /// </summary>
    public float OvershootRate = 30;
    /// <summary>
    /// Allows the user to have a fixed fire distance.
    /// A -1 value means do not bother fixing distance.
    /// </summary>
    public float FireDistance = -1;

    private MeshFilter filter;
    private float triggerTime;

    public MonoBehaviour Target
    {
        get;
        set;
    }

    public override void Trigger(float time)
    {
        // A trigger more than 1 s in the future is refused. It clears the target and keeps the old
        // trigger time.
        if (Time.time > time - 1)
            triggerTime = time;
        else
            this.Target = null;
        base.Trigger(time);
    }
    public void LateUpdate()
    {
        // Sound plays once, on the frame that crosses the trigger time.
        if (Time.time - Time.deltaTime < triggerTime && Time.time >= triggerTime)
        {
            if (ShootAudio != null)
                ShootAudio.Play(transform.position);
        }

        float point = triggerTime;
        // Three phases around the trigger. Prep runs from PrepTime (negative) to 0, sustain from 0
        // to ShootTime, and fade from ShootTime to DownTime. Defaults give -1..0, 0..1 and 1..1.2
        // s.
        float timePrep = Mathf2.Unlerp(point + PrepTime, point, Time.time);
        float timeSustain = Mathf2.Unlerp(point, point + ShootTime, Time.time);
        float timeFade = Mathf2.Unlerp(point + ShootTime, point + DownTime, Time.time);

        // Cross-section grows to 1 in prep, swells toward 1.5 and settles at 0.8 during sustain,
        // and shrinks to 0 in fade. Z is carried separately and set per visual below.
        var scale = new Vector3(0.3f, 0.3f, 0.1f);
        scale = Vector2.Lerp(scale.XY(), new Vector2(1f, 1f),
                             Easing.PowerOut(0f, 1f, 2f, timePrep)).Z(scale.z);
        scale = Vector2.Lerp(scale.XY(), new Vector2(1.5f, 1.5f),
                             Easing.PowerOut(0f, 1f, 4f, timeSustain)).Z(scale.z);
        scale = Vector2.Lerp(scale.XY(), new Vector2(0.8f, 0.8f),
                             Easing.PowerIn(0f, 1f, 1f, timeSustain)).Z(scale.z);
        scale = Vector2.Lerp(scale.XY(), new Vector2(0f, 0f),
                             Easing.PowerIn(0f, 1f, 1f, timeFade)).Z(scale.z);

        float prepZ = Easing.PowerInOut(scale.z, 0.2f, 2, timePrep);
        
        var tPosC = Vector3.zero;

        if (this.Target != null)
        {
            // Grunts are aimed through GetPositionIn(0). Other targets are aimed at their
            // transform.
            tPosC = this.Target is Grunt ? 
                ((Grunt)Target).GetPositionIn(0) : Target.transform.position;
        }

        for (int i = 0; i < Visuals.Length; i++)
        {
            var visu = Visuals[i];
            // Visuals show only between the start of prep and the end of fade.
            visu.gameObject.SetActive(timePrep > 0 && timeFade < 1);
            if (!visu.gameObject.activeInHierarchy)
                continue;

            if (Target != null)
            {
                var tPos = tPosC;
                // Per-visual jitter depends only on triggerTime and the index, so it stays fixed
                // for the whole shot.
                tPos += new Vector3(
                    Mathf.Sin(triggerTime * 300 + i),
                    Mathf.Cos(triggerTime * 180 + i), 0) * this.TargetVariance;

                // Length eases to the distance of the unjittered target. Each extra visual takes
                // 0.04 more of the sustain phase to reach it.
                scale.z = Mathf.Lerp(prepZ,
                    Vector3.Distance(transform.position, tPosC), 
                    Mathf2.Unlerp(0, 0.2f + i * 0.04f, timeSustain));
                // Aim is frozen once fading starts.
                if (timeFade <= 0)
                    visu.LookAt(tPos);
            }
            else if (FireDistance != -1)
            {
                scale.z = Mathf.Lerp(prepZ, FireDistance, Mathf2.Unlerp(0, 0.2f + i * 0.04f, timeSustain));
            }
            else
            {
                // With no target and no fixed distance, the beam keeps extending at OvershootRate
                // units per second.
                scale.z = visu.localScale.z + Time.deltaTime * OvershootRate;
            }

            visu.localScale = scale;
        }

        UpdateMesh(timeSustain, 1 - timeFade);
    }

    /// <summary>
    /// Builds one ribbon strip for all visuals. Vertices come in pairs, and each consecutive pair
    /// of pairs forms a quad via _segInds.
    /// </summary>
    public void UpdateMesh(float time, float activation)
    {
        var filter = GetComponent<MeshFilter>();
        if (filter == null)
            return;

        var mainCamera = Scene.Instance.CameraManager.MainCamera;

        for (int i = 0; i < Visuals.Length; i++)
        {
            var visu = Visuals[i];
            if (!visu.gameObject.activeInHierarchy)
                continue;

            var start = transform.InverseTransformPoint(visu.position);
            var forth = transform.InverseTransformDirection(visu.forward);
            var upv = transform.InverseTransformDirection(visu.up);
            var sidev = transform.InverseTransformDirection(visu.right);
            if (mainCamera != null)
            {
                // The width axis is perpendicular to both the beam and the camera offset, so the
                // ribbon faces the camera.
                sidev = Vector3.Cross(forth, 
                    transform.InverseTransformDirection(transform.position - mainCamera.transform.position)).normalized;
            }

            float length = visu.localScale.z;
            const float Step = 0.2f;
            var beamWidth = Easing.PowerIn(
                BeamWidthSustained * 2,
                Easing.PowerOut(
                    BeamWidthInitial, 
                    BeamWidthSustained, 6, time), 3, activation);

            float spiralRot = Time.time * BeamSpiralRotateRate;

            // Doubled start and end vertices give zero-area quads that bridge separate beams
            // within one strip.
            if (Visuals.Length > 1)
            {
                for (int j = 0; j < 2; j++)
                    vertices.Add(start);
            }
            for (float x = 0; x < length; x += Step)
            {
                // The spiral swing is 0 at the beam start and reaches beamWidth after
                // BeamWidthFadeInL units.
                float fade = 1 - Mathf.Clamp01(x / BeamWidthFadeInL);
                float fadeLight = beamWidth * (1 - fade * fade * fade * fade);
                float sr = spiralRot + x * BeamSpiralLength;
                var spiral = new Vector2(Mathf.Sin(sr), 0);
                var pos2 = start + forth * x + (sidev * spiral.x + upv * spiral.y) * fadeLight;
                for (int ix = 0; ix < 2; ix++)
                {
                    const float WidthRev = 0.04f;
                    // Ribbon width is 0.04 * activation². Full activation gives ±0.02 around the
                    // centre line.
                    var tex = sidev * ((ix - 0.5f) * activation * activation);
                    vertices.Add(pos2 + tex * WidthRev);
                }
            }
            if (Visuals.Length > 1)
            {
                for (int j = 0; j < 2; j++)
                    vertices.Add(start + forth * length);
            }
        }

        if (filter.sharedMesh == null)
        {
            filter.sharedMesh = new Mesh() { name = "Laser" };
            filter.sharedMesh.MarkDynamic();
        }

        var mesh = filter.sharedMesh;

        /* Note about indices: since the overall runtime of the
         * laser is at most a second, we assume that the mesh needs
         * only be updated if the number of requested segments is greater
         * or less than the number of allocated segments.
         *
         * Moreover, this helps reduce the amount of triangle validity checking.
         * If and when the mesh is updated, its bounds should be updated as well.
         */

        int freq = Mathf.Max((vertices.Count / 2) - 1, 0);
        // Indices are rebuilt only when the quad count changes. The static index list grows or
        // shrinks from its current size, since its pattern depends only on the count.
        if (mesh.triangles.Length != freq * _segInds.Length)
        {
            int old = indices.Count / _segInds.Length;
            if (freq < old)
            {
                indices.RemoveRange(freq * _segInds.Length, (old - freq) * _segInds.Length);
            }
            else
            {
                for (int j = old; j < freq; j++)
                {
                    int off = j * 2;
                    for (int x = 0; x < _segInds.Length; x++)
                        indices.Add(_segInds[x] + off);
                }
            }

            mesh.Clear();
            mesh.vertices = vertices.ToArray();
            mesh.triangles = indices.ToArray();
        }
        else
        {
            // With the same count, only positions are copied into the existing mesh.
            var vertsExisting = mesh.vertices;
            int length = Mathf.Min(vertsExisting.Length, vertices.Count);
            for (int j = 0; j < length; j++)
                vertsExisting[j] = vertices[j];
            mesh.vertices = vertsExisting;
        }
        // The vertex buffer is static and shared by every laser, so it must be empty before the
        // next call.
        vertices.Clear();
    }

    private static readonly List<Vector3> vertices = new List<Vector3>();
    private static readonly List<int> indices = new List<int>();
    public static readonly int[] _segInds = new int[] { 0, 2, 1, 1, 2, 3 };
}
