/*
 * Adds screen shake and a pull-back for tall screens on top of the camera's transform. Update
 * subtracts the offset it applied last frame, rebuilds it from all live shakes plus a move along
 * forward, and adds it again. Because of this, the offsets do not accumulate from frame to frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraGame : MonoBehaviour
{
    public Camera Camera;

    [System.NonSerialized]
    public List<ShakeInstance> Shakes = new List<ShakeInstance>();

    private Vector3 delta;

    [System.Serializable]
    public struct ShakeInstance
    {
        public float StartTime;
        public float Duration;
        public float Intensity;
        public int Rnd;
        public Vector3 Swing;

        public float EndTime { get { return StartTime + Duration; } }
    }

    public CameraDraggable WorldDrag;

    public float CriticalAspect = 0.5625f;

    public void Update()
    {
        for (int i = 0; i < Shakes.Count; i++)
        {
            if (Time.time > Shakes[i].EndTime)
            {
                Shakes.RemoveAt(i--);
            }
        }

        // Apply
        transform.position -= delta;
        delta = GetShake(Time.time);
        var aspect = (float)Screen.height / (float)Screen.width;
        // Height over width times CriticalAspect only pulls back above 1. At 1080x2400 it gives
        // 1.25, so the offset is 25 - 31.25 = -6.25 along forward, clamped at -7.
        var dist = transform.forward * Mathf.Clamp(25 - 25 * Mathf.Max(CriticalAspect * aspect, 1), -7, 0);
        delta += dist;
        transform.position += delta;
    }

    private Vector3 GetShake(float time)
    {
        var res = Vector3.zero;

        for (int i = 0; i < Shakes.Count; i++)
        {
            var shake = Shakes[i];

            var shakeTime = Time.time - shake.StartTime;
            if (shakeTime > 0)
            {
                var shakeFac = Mathf.Clamp01(shakeTime / shake.Duration);
                var successiveShake = new Vector3(Mathf.Sin(shakeTime * 60), Mathf.Sin(shakeTime * 65), Mathf.Sin(shakeTime * 70));

                // The low three bits of Rnd flip the sign of each axis, so simultaneous shakes
                // don't vibrate in lockstep.
                if ((shake.Rnd & 1) != 0)
                    successiveShake.x *= -1;
                if ((shake.Rnd & 2) != 0)
                    successiveShake.y *= -1;
                if ((shake.Rnd & 4) != 0)
                    successiveShake.z *= -1;

                // Swing peaks at half strength mid-shake (0.5 x 0.5 / 0.5), while the vibration
                // goes through Easing.PowerIn from Intensity to 0 over Duration.
                res += (shake.Swing * shakeFac * (1 - shakeFac) / 0.5f) + successiveShake * Easing.PowerIn(shake.Intensity, 0, 2, shakeFac);
            }
        }

        return res;
    }

    public void Shake(float intensity, float duration)
    {
        Shake(intensity, duration, Vector3.zero);
    }

    public void Shake(float intensity, float duration, Vector3 swing)
    {
        // With screen shake off in settings, no shake is recorded.
        if (!Scene.Instance.Settings.GetScreenShake())
            return;

        Shakes.Add(new ShakeInstance()
        {
            Intensity = intensity,
            Duration = duration,
            StartTime = Time.time,
            Rnd = Random.Range(0, 1 << 4),
            Swing = swing,
        });
    }
}
