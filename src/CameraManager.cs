/*
 * Decides what the main camera shows and where. Opaque UI and overlay registrations, together with
 * the first active UICameraBounds, decide which cameras render and set the main camera's viewport.
 * A counter of clear requests picks whether the clear camera or the main camera paints the
 * background. Timed modifications add FOV, offset and rotation on top of the camera each time
 * PushModifications runs, each fading in and out. CameraSummation separately blends several
 * cameras' state by weight.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CameraManager : MonoBehaviour
{
    [System.Serializable]
    public struct CameraSummation
    {
        public Vector3 Position;
        public Vector3 Look;
        public Vector3 Up;
        public float OrthoSize;
        public Rect ViewportRect;
        public Color BackgroundColor;

        /// <summary>
        /// Adds this camera's position, a look point 20 units ahead, its up vector, FOV and colour,
        /// each scaled by amnt, plus its viewport lerped up from an empty rect. Weights summing to
        /// 1 across calls give a blend that Apply writes back to a camera.
        /// </summary>
        public static CameraSummation Aggregate(CameraSummation res, Camera camera, float amnt)
        {
            var pos = camera.transform.position;
            var look = camera.transform.TransformPoint(Vector3.forward * 20);
            var fov = camera.fieldOfView;
            var viewport = RectEx.Lerp(new Rect(0, 0, 0, 0), camera.rect, amnt);

            res.Position += pos * amnt;
            res.Look += look * amnt;
            res.Up += camera.transform.TransformDirection(Vector3.up) * amnt;
            res.OrthoSize += fov * amnt;
            res.ViewportRect = RectEx.Add(res.ViewportRect, viewport);
            res.BackgroundColor += camera.backgroundColor * amnt;

            return res;
        }

        public void Apply(Camera camera)
        {
            var trans = camera.transform;
            trans.position = Position;
            trans.LookAt(Look, Up);
            camera.fieldOfView = OrthoSize;
            camera.rect = ViewportRect;
            camera.backgroundColor = BackgroundColor;
        }
    }

    private int clearRequiredCount = 0;
    public Color RequiredClearColour = Color.black;

    public Camera ClearCamera;
    public Camera MainCamera;
    public Camera OverlayCamera;
    public Camera UICamera;

    public UICameraBounds[] CameraBounds;

    public GameObject Vignette;

    [System.Serializable]
    public class Modification
    {
        public float StartTime;
        public float DurationIn;
        public float DurationOut;
        public float FOV;
        public Vector3 Offset;
        public Quaternion Rotation;
    }
    private List<Modification> modifications = new List<Modification>();

    private List<MonoBehaviour> overlays = new List<MonoBehaviour>();
    private List<MonoBehaviour> opaqueUIs = new List<MonoBehaviour>();

    public void NotifyClearRequired(bool enable)
    {
        // Each enable must be matched by a disable; any non-zero count switches SetClearColour to
        // the main-camera path.
        clearRequiredCount += enable ? 1 : -1;
    }

    public Modification BeginModification()
    {
        // Zero fade-in and endless fade-out give full strength at once until EndModification. FOV
        // starts at 0 and is set on the returned object.
        return BeginModification(Vector3.zero, Quaternion.identity, 0, float.MaxValue);
    }

    public Modification BeginModification(Vector3 delta, Quaternion rotation, float durIn, float durOut)
    {
        var mod = new Modification()
        {
            Offset = delta,
            Rotation = rotation,
            DurationIn = durIn,
            DurationOut = durOut,
            StartTime = Time.time,
        };

        modifications.Add(mod);

        return mod;
    }

    public void EndModification(ref Modification modification, float duration = 0)
    {
        if (modification == null)
            return;

        var prevAmnt = modification.DurationIn > 0 ? Mathf.Clamp01((Time.time - modification.StartTime) / modification.DurationIn) : 1;
        modification.DurationOut = duration;
        // Rewinds StartTime so the fade-out begins at the weight already reached. With DurationIn
        // 1, ended 0.25 s in, and duration 2, modTime becomes 2.5 and the fade-out factor 0.25,
        // matching the weight before the call. A duration of 0 removes the modification on the
        // next PushModifications.
        modification.StartTime = Time.time - modification.DurationIn - (1f - prevAmnt) * modification.DurationOut;
        // Clearing the caller's reference makes a second EndModification do nothing.
        modification = null;
    }

    public bool HasOverlays
    {
        get
        {
            return overlays.Count > 0;
        }
    }

    public void NotifyOpaqueOverlay(MonoBehaviour item, bool enabled)
    {
        // Acting only when membership differs from enabled stops repeat calls from adding
        // duplicates or removing twice.
        if (overlays.Contains(item) != enabled)
        {
            if (enabled)
            {
                overlays.Add(item);
            }
            else
            {
                overlays.Remove(item);
            }
        }
    }

    public bool HasOpaqueUI
    {
        get
        {
            return opaqueUIs.Count > 0;
        }
    }
    public void NotifyOpaqueUI(MonoBehaviour item, bool enabled)
    {
        if (opaqueUIs.Contains(item) != enabled)
        {
            if (enabled)
            {
                opaqueUIs.Add(item);
            }
            else
            {
                opaqueUIs.Remove(item);
            }
        }
    }

    private UICameraBounds GetCameraBounds()
    {
        for (int i = 0; i < CameraBounds.Length; i++)
        {
            if (CameraBounds[i].isActiveAndEnabled)
            {
                return CameraBounds[i];
            }
        }

        return null;
    }

    public void UpdateCameraEnableds()
    {
        var cameraBounds = GetCameraBounds();
        var boundsEnabled = cameraBounds != null && cameraBounds.isActiveAndEnabled;

        if (boundsEnabled)
        {
            cameraBounds.UpdateBounds();
            var rect = cameraBounds.CurrentRect;
            // The main camera renders only with no opaque UI, no overlay and a non-empty bounds
            // rect; with no active bounds it is off.
            MainCamera.enabled = opaqueUIs.Count == 0 && overlays.Count == 0 && cameraBounds.isActiveAndEnabled && rect.width > 0 && rect.height > 0;
        }
        else
        {
            MainCamera.enabled = boundsEnabled;
        }

        UICamera.enabled = overlays.Count == 0;

        Vignette.SetActive(MainCamera.enabled);
    }

    public void UpdateBounds()
    {
        var cameraBounds = GetCameraBounds();
        if (cameraBounds != null && cameraBounds.isActiveAndEnabled)
        {
            var currentRect = cameraBounds.CurrentRect;
            var rect = cameraBounds.FullRect;
            if (MainCamera.enabled)
            {
                currentRect.height = Mathf.Max(currentRect.height, 8f / Screen.height);
                MainCamera.rect = currentRect;
                // Scales whatever FOV is current by the viewport's share of the full height, so 60
                // becomes 30 at half height and repeated calls compound. The height floor keeps
                // the viewport at least 8 pixels tall.
                MainCamera.fieldOfView *= currentRect.height / rect.height;
            }
        }
    }

    public void SetClearColour(Color color)
    {
        // With no clear requests, the clear camera paints the colour and the main camera draws
        // over it without clearing. Otherwise the main camera clears to the colour itself and the
        // clear camera uses RequiredClearColour.
        if (clearRequiredCount == 0)
        {
            ClearCamera.backgroundColor = color;
            MainCamera.clearFlags = CameraClearFlags.Nothing;
        }
        else
        {
            MainCamera.backgroundColor = color;
            MainCamera.clearFlags = CameraClearFlags.SolidColor;
            ClearCamera.backgroundColor = RequiredClearColour;
        }
    }

    public void PushModifications()
    {
        var cam = MainCamera;
        float fov = 0;
        Vector3 pos = Vector3.zero;
        Quaternion rotation = Quaternion.identity;

        for (int i = 0; i < modifications.Count; i++)
        {
            var mod = modifications[i];

            var modTime = Time.time - mod.StartTime;
            // An open-ended modification's DurationOut of float.MaxValue keeps this sum from ever
            // being reached.
            if (modTime >= (mod.DurationIn + mod.DurationOut))
            {
                modifications.RemoveAt(i--);
                continue;
            }

            var interp = 1f;

            if (mod.DurationIn < float.MaxValue)
                interp *= GetInterp(0, mod.DurationIn, modTime);

            if (mod.DurationOut < float.MaxValue)
                interp *= (1f - GetInterp(0, mod.DurationOut, modTime - mod.DurationIn));

            // The weight is fade-in progress times the remaining fade-out, eased. FOV and offset
            // add up across modifications and rotations compose, all on top of the camera's
            // current values.
            interp = Easing.PowerInOut(0, 1, 2, interp);

            fov += mod.FOV * interp;
            pos += mod.Offset * interp;
            rotation *= Quaternion.Lerp(Quaternion.identity, mod.Rotation, interp);
        }

        cam.fieldOfView += fov;
        cam.transform.position += pos;
        cam.transform.rotation = rotation * cam.transform.rotation;
    }

    private float GetInterp(float from, float to, float mtime)
    {
        // A zero-length fade is a step at mtime 0; otherwise Mathf.InverseLerp clamps progress to
        // the 0..1 range.
        if (from == to)
            return mtime >= 0 ? 1 : 0;

        return Mathf.InverseLerp(from, to, mtime);
    }
}
