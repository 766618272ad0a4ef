/*
 * Plays a five-second overlay showcase of a tower on unscaled real time, so it keeps running
 * whatever Time.timeScale is. Initialize records the source tower and an optionally delayed start.
 * Update waits while the start lies in the future, then on its first active frame builds a
 * disabled copy of the tower under TargetTransform, at the source's on-screen position, and hides
 * the source. Each frame it eases the copy to its showcase pose, fades the background, flash, glow
 * and details, and tells the camera manager whether the background is opaque. The source reappears
 * after 2 s, and the object destroys itself after 5 s.
 */
using UnityEngine;

public class Reveal_TowerUnlocked : MonoBehaviour
{
    public Transform    TargetTransform;

    public MeshRenderer BackgroundQuad;
    public MeshRenderer ForegroundQuad;
    public MeshRenderer GlowQuad;

    public ParticleSystem PulseParticles;
    public ParticleSystem BulletBatchOverride;

    public Transform    DetailsPanel;
    public Renderer[]   DetailRenderers;
    public TextMesh     NameText;
    public TextMesh     StatsText;

    public Tower        Tower;
    public Tower        SourceTower;

    public Gradient     BGColor1;
    public Gradient     BGColor2;
    public Gradient     BGColor3;

    public AnimationCurve ScaleCurve;

    public AudioSourceRandomizer Sound_Begin;
    public AudioSourceRandomizer Sound_Pulse;
    public AudioSourceRandomizer Sound_End;

    private float showTime;

    /// <summary>
    /// Counts enabled reveals of both kinds, since Reveal_GiftUnlocked forwards its ShowCount here.
    /// </summary>
    public static int ShowCount = 0;

    public float TimeSinceShow { get { return Time.realtimeSinceStartup - showTime; } }

    public void OnEnable()
    {
        ++ShowCount;
    }

    public void OnDisable()
    {
        --ShowCount;
    }

    /// <summary>
    /// A positive delay puts showTime in the future, so TimeSinceShow stays negative and Update
    /// does nothing until it elapses; Sound_Begin waits the same delay. Renderers are gathered with
    /// inactive children included, because the panel has just been disabled.
    /// </summary>
    public void Initialize(Tower tower, float delay = 0f)
    {
        SourceTower = tower;
        showTime    = Time.realtimeSinceStartup + delay;
        BackgroundQuad.gameObject.SetActive(false);
        ForegroundQuad.gameObject.SetActive(false);
        GlowQuad.gameObject.SetActive(false);
        DetailsPanel.gameObject.SetActive(false);
        DetailRenderers = DetailsPanel.GetComponentsInChildren<Renderer>(true);
        Update();

        if (Sound_Begin != null)
        {
            Sound_Begin.PlayDelayed(delay);
        }

        Scene.Instance.TimeQuality.Require(0f, 5f);
    }
    
    public void Update()
    {
        if (TimeSinceShow < 0f)
        {
            return;
        }

        float trlerp    = Easing.StatefulPowerIn(TimeSinceShow, Time.unscaledDeltaTime, 0.8f, 3f);
        float tolerp    = Easing.PowerIn(0f, 1f, 3f, Mathf2.Unlerp(4f, 4.5f, TimeSinceShow));

        // Reveal tower.
        if (Tower == null && showTime > 0f && tolerp < 1f)
        {
            // Runs once: the copy stays in Tower, and after it is destroyed at tolerp 1 this
            // condition stays false.
            TowerType towerType = SourceTower.Type;
            Tower tower         = towerType.Create(null, true);
            
            if (towerType.ShowOffExtrasPrefab != null)
            {
                Transform extraVisual       = UnityExt.Instantiate(towerType.ShowOffExtrasPrefab, tower.transform, true, false);
                extraVisual.localPosition   = Vector3.zero;
            }

            // Parenting keeps the world pose, but position, scale and rotation are all overwritten
            // below.
            tower.SetLayer(TargetTransform.gameObject.layer, true);
            tower.transform.SetParent(TargetTransform, true);

            // Instantiate position where it was in the world, with max scale 1.
            CameraManager camMgr    = Scene.Instance.CameraManager;
            // Both points are projected through the main camera and back through the overlay
            // camera. Their overlay distance, divided by TargetTransform's x scale, makes the copy
            // match the source's on-screen size.
            Vector3 centerScreenPos = camMgr.MainCamera.WorldToScreenPoint(SourceTower.transform.position);
            Vector3 centerOverlayPos= camMgr.OverlayCamera.ScreenToWorldPoint(centerScreenPos);
            Vector3 topScreenPos    = camMgr.MainCamera.WorldToScreenPoint(SourceTower.transform.TransformPoint(Vector3.up)); // (Screen is Y up, World map Z up).
            Vector3 topOverlayPos   = camMgr.OverlayCamera.ScreenToWorldPoint(topScreenPos);

            tower.transform.position    = centerOverlayPos;
            tower.transform.localScale  = Vector3.one * (topOverlayPos - centerOverlayPos).magnitude / TargetTransform.localScale.x;
            tower.transform.rotation    = SourceTower.transform.rotation;
            tower.Pivot.localRotation   = SourceTower.Pivot.localRotation;

            NameText.text               = towerType.Name;
            // Rounds the estimated income per second, so 12.6 shows as "+13".
            StatsText.text              = "+" + Mathf.RoundToInt(SourceTower.EstimateIncomePerSecond());

            Tower = tower;
            // The copy stays disabled; only laser towers are enabled again, at 0.5 s.
            Tower.enabled = false;

            // Sends the copy's projectile or barrel particles to BulletBatchOverride instead of
            // the usual bullet batch.
            TEffect effect = tower.LaserEffect;
            if (effect is TEProjectile)
            {
                TEProjectile projectileEffect     = (TEProjectile)effect;
                projectileEffect.BulletBatch      = null;
                projectileEffect.BulletParticles  = BulletBatchOverride;
            }
            else if (effect is TEBarrel6x6)
            {
                TEBarrel6x6 barrelEffect          = (TEBarrel6x6)effect;
                barrelEffect.Particles            = BulletBatchOverride;
            }

            // Hide in-world tower visual.
            SourceTower.gameObject.SetActive(false);

            // Show BG visuals.
            BackgroundQuad.gameObject.SetActive(true);
            ForegroundQuad.gameObject.SetActive(true);
            GlowQuad.gameObject.SetActive(true);
            
            // Background fullscreen.
            Transform bgQuadTransform   = BackgroundQuad.transform;
            float aspect                = camMgr.OverlayCamera.aspect;
            bgQuadTransform.localScale  = Vector3.one * Mathf.Max(1f, aspect);
        }

        // Animate tower.
        if (Tower != null)
        {
            // Show.
            if (TimeSinceShow >= 0.5f && TimeSinceShow - Time.unscaledDeltaTime < 0.5f && Tower is TowerLaser)
            {
                // On the frame crossing 0.5 s, the laser's Shoot is reset before the tower is
                // enabled.
                TowerLaser towerLaser   = (TowerLaser)Tower;
                towerLaser.Shoot.Reset();

                Tower.enabled = true;
            }

            // ScaleCurve is read in seconds since the start. It scales both the offset and size
            // targets, and trlerp blends toward them each frame.
            float scale                 = ScaleCurve.Evaluate(TimeSinceShow);
            Tower.transform.localPosition   = Vector3.Lerp(Tower.transform.localPosition, Tower.Type.ShowOffOffset * scale * (1f - tolerp), trlerp);
            Tower.transform.localRotation   = Quaternion.Lerp(Tower.transform.localRotation, Quaternion.identity, trlerp);

            if (SourceTower != null)
            {
                TowerType towerType         = SourceTower.Type;
                Tower.transform.localScale  = Vector3.Lerp(Tower.transform.localScale, towerType.ShowOffScale * scale * Vector3.Lerp(Vector3.one, Vector3.zero, tolerp), trlerp);
                // Tilts the pivot by ShowOffRot degrees about X on top of the prefab's resting
                // pivot rotation.
                Tower.Pivot.localRotation   = Quaternion.Lerp(Tower.Pivot.localRotation, Quaternion.AngleAxis(towerType.ShowOffRot, Vector3.right) * Tower.Type.TowerPrefab.Pivot.localRotation, trlerp);
            }

            // Destroy.
            if (tolerp >= 1f)
            {
                // Removes the copy at 4.5 s, when tolerp reaches 1, leaving the background to
                // finish fading.
                Destroy(Tower.gameObject);
                Tower = null;
            }
        }

        // Fires once, on the frame that crosses 1.83 s.
        if (TimeSinceShow >= 1.83f && TimeSinceShow - Time.unscaledDeltaTime < 1.83f)
        {
            if (PulseParticles != null)
            {
                PulseParticles.Play();
            }

            if (Sound_Pulse != null)
            {
                Sound_Pulse.Play();
            }
        }

        // Dividing by 5 walks the gradients from 0 to 1 across the show, while the quad turns 60
        // degrees per second.
        SetBGCol(TimeSinceShow / 5f);
        BackgroundQuad.transform.localRotation  = Quaternion.AngleAxis(TimeSinceShow * 60f, Vector3.forward);

        // Black, quickly shown, slowly taken away.
        float bgAlpha   = Easing.PowerOut(0f, 1f, 2f, Mathf2.Unlerp(0f, 1f, TimeSinceShow))
                        * Easing.PowerIn(1f, 0f, 2f, Mathf2.Unlerp(3.8f, 4.7f, TimeSinceShow));
        SetA(BackgroundQuad, bgAlpha);

        // White, bright, quickly taken away.
        SetA(ForegroundQuad, TimeSinceShow < 0.8f ? 0f : Easing.PowerOut(1f, 0f, 3f, Mathf2.Unlerp(.9f, 2.5f / 1.2f, TimeSinceShow)));

        // White, slightly transparent, slowly shown, slowly taken away.
        SetA(GlowQuad, (TimeSinceShow < 0.8f ? 0f : 0.5f) * Easing.PowerInOut(1f, 0f, 3f, Mathf2.Unlerp(2f, 5f, TimeSinceShow)));

        // Show details text.
        if (TimeSinceShow > .9f)
        {
            // Details fade out between 3.8 s and 4.5 s, and each renderer is deactivated at zero
            // alpha.
            DetailsPanel.gameObject.SetActive(true);
            float alpha = Easing.PowerOut(1f, 0f, 3f, Mathf2.Unlerp(3.8f, 4.5f, TimeSinceShow));
            for (int i = 0; i < DetailRenderers.Length; ++i)
            {
                SetA(DetailRenderers[i], alpha);
            }
        }

        // Destroy when done.
        Scene.Instance.CameraManager.NotifyOpaqueOverlay(this, bgAlpha >= 1f);
        // The world tower returns at 2 s, while bgAlpha is still 1.
        if (TimeSinceShow > 2f && SourceTower != null)
        {
            SourceTower.gameObject.SetActive(true);
        }
        
        if (TimeSinceShow > 5f)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Clears the opaque flag Update may have left true; the null checks cover teardown after the
    /// scene or its camera manager is gone.
    /// </summary>
    public void OnDestroy()
    {
        if (Scene.Instance != null && Scene.Instance.CameraManager != null)
        {
            Scene.Instance.CameraManager.NotifyOpaqueOverlay(this, false);
        }
    }

    void SetAPremult(Renderer ren, float a)
    {
        ren.material.color          = Color.white * a;
    }

    /// <summary>
    /// Has no null check, so every renderer passed must be assigned.
    /// </summary>
    void SetA(Renderer ren, float a)
    {
        ren.gameObject.SetActive(a > 0f);

        Color col                   = ren.material.color;
        col.a                       = a;
        ren.material.color          = col;
    }

    [ContextMenu("SetBG Beg")]
    public void SetBGBeg()
    {
        SetBGCol(0f);
    }

    [ContextMenu("SetBG 1")]
    public void SetBG1()
    {
        SetBGCol(1f / 10f);
    }

    [ContextMenu("SetBG 2")]
    public void SetBG2()
    {
        SetBGCol(2f / 10f);
    }

    [ContextMenu("SetBG 3")]
    public void SetBG3()
    {
        SetBGCol(3f / 10f);
    }

    [ContextMenu("SetBG 4")]
    public void SetBG4()
    {
        SetBGCol(4f / 10f);
    }

    [ContextMenu("SetBG 5")]
    public void SetBG5()
    {
        SetBGCol(5f / 10f);
    }

    [ContextMenu("SetBG End")]
    public void SetBGEnd()
    {
        SetBGCol(1f);
    }

    /// <summary>
    /// nTime runs from 0 to 1 across the gradients and is written into the shared material. The
    /// context-menu entries above preview fixed points in that range.
    /// </summary>
    public void SetBGCol(float nTime)
    {
        Material mat        = BackgroundQuad.sharedMaterial;
        mat.SetColor("_Color1", BGColor1.Evaluate(nTime));
        mat.SetColor("_Color2", BGColor2.Evaluate(nTime));
        mat.SetColor("_Color3", BGColor3.Evaluate(nTime));
    }
}
