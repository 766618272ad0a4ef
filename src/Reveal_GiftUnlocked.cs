/*
 * Plays a five-second overlay reveal for a gift. A copy of the gift is placed in the overlay where
 * the world gift appears on screen, then drops and shrinks away while a copy of the unlocked tower
 * bubbles up in its place with its name panel. Initialize builds the copies under Pivot and starts
 * the clock, and Update derives every pose and fade from TimeSinceShow each frame through the four
 * animation helpers and the three quads. For duplicates, the tower shrinks away at about 3.03 s,
 * and five coins scatter, then fly to the UI coin counter, each reporting income as it lands.
 */
using UnityEngine;

public class Reveal_GiftUnlocked : MonoBehaviour
{
    /// <summary>
    /// Filled at runtime rather than in the prefab: Gift and TowerVisuals by Initialize,
    /// CoinVisuals lazily by DTAnimation.
    /// </summary>
    [HideInInspector]
    public Transform    Gift;
    [HideInInspector]
    public Transform    TowerVisuals;
    [HideInInspector]
    public Transform[]  CoinVisuals;
    [HideInInspector]
    public TowerType    TowerType;
    [HideInInspector]
    public bool         Duplicate;

    // Prefab --

    public Transform    Pivot;
    public ParticleSystem PulseParticles;

    public Transform    DetailsPanel;
    public TextMesh     NameText;
    public TextMesh     DuplicateText;

    public MeshRenderer BackgroundQuad;
    public MeshRenderer ForegroundQuad;
    public MeshRenderer GlowQuad;

    public Gradient     BGColor1;
    public Gradient     BGColor2;
    public Gradient     BGColor3;

    public AudioSourceRandomizer Sound_Begin;
    public AudioSourceRandomizer Sound_Pulse;
    public AudioSourceRandomizer Sound_End;

    public Vector3      ShowOffOffset = Vector3.zero;

    /// <summary>
    /// Set to Time.time by Initialize, so this reveal runs on scaled game time.
    /// </summary>
    private float showTime;

    public float TimeSinceShow { get { return Time.time - showTime; } }

    /// <summary>
    /// Forwards to Reveal_TowerUnlocked.ShowCount, so both reveal kinds share one count of enabled
    /// instances, kept balanced by OnEnable and OnDisable.
    /// </summary>
    public static int ShowCount
    {
        get { return Reveal_TowerUnlocked.ShowCount; }
        set { Reveal_TowerUnlocked.ShowCount = value; }
    }

    public void OnEnable()
    {
        ++ShowCount;
    }

    public void OnDisable()
    {
        --ShowCount;
    }

    /// <summary>
    /// The closing Update call poses everything on this same frame, so the prefab's default pose is
    /// never shown.
    /// </summary>
    public void Initialize(GoldenTurretGift sourceGift, TowerType towerType, bool duplicate = false)
    {
        TowerType = towerType;
        Duplicate = duplicate;

        // Local gift.
        Gift = Cleanup(UnityExt.Instantiate(sourceGift, null, false, false));

        // Local tower.
        Tower previewTower = towerType.Create(null, false);
        previewTower.UpdateSheen(true);

        TowerVisuals = Cleanup(previewTower);
        NameText.text = towerType.Name;

        // Position gift where it was in the world, with max scale 1.
        CameraManager camMgr = Scene.Instance.CameraManager;
        // Projects the gift centre, and a point one local unit above it, through the main camera
        // to the screen and back out through the overlay camera, so the copy lands on the same
        // screen spot.
        Vector3 centerScreenPos = camMgr.MainCamera.WorldToScreenPoint(sourceGift.transform.position);
        Vector3 centerOverlayPos = camMgr.OverlayCamera.ScreenToWorldPoint(centerScreenPos);
        Vector3 topScreenPos = camMgr.MainCamera.WorldToScreenPoint(sourceGift.transform.TransformPoint(Vector3.up)); // (Screen is Y up, World map Z up).
        Vector3 topOverlayPos = camMgr.OverlayCamera.ScreenToWorldPoint(topScreenPos);

        Gift.transform.position = centerOverlayPos;
        // The overlay distance between the two points sets the scale, matching the gift's
        // on-screen size, and dividing by Pivot's x scale offsets the parent: a distance of 0.6
        // under a Pivot scaled 2 gives 0.3.
        Gift.transform.localScale = Vector3.one * (topOverlayPos - centerOverlayPos).magnitude / Pivot.localScale.x;
        Gift.transform.rotation = sourceGift.transform.rotation;

        // Background fullscreen.
        Transform bgQuadTransform = BackgroundQuad.transform;
        float aspect = camMgr.OverlayCamera.aspect;
        // Takes the larger of 1 and the aspect, so a 16:9 screen (aspect about 1.78) scales the
        // quad by 1.78 to span the width.
        bgQuadTransform.localScale = Vector3.one * Mathf.Max(1f, aspect);

        showTime = Time.time;
        Update();
    }

    /// <summary>
    /// Reparents without keeping the world pose, since callers set the pose afterwards, and moves
    /// the hierarchy onto Pivot's layer. It destroys only the passed component, at the end of the
    /// frame, so the visuals stay.
    /// </summary>
    private Transform Cleanup(Component item)
    {
        Transform itemTran = item.transform;
        itemTran.SetParent(Pivot, false);
        item.SetLayer(Pivot.gameObject.layer, true);
        Destroy(item);
        itemTran.gameObject.SetActive(true);

        return itemTran;
    }

    public void Update()
    {
        if (TimeSinceShow < 0f)
        {
            return;
        }

        // trlerp is the per-frame blend toward the target pose, and trtime reaches zero at 1.83 s,
        // when the gift opens. tolerp runs from 0 at 4 s to 1 at 4.5 s and drives the final
        // shrink-out.
        float trlerp    = Easing.StatefulPowerIn(TimeSinceShow, Time.deltaTime, 0.8f, 3f);
        float trtime    = TimeSinceShow - 1.83f;
        float tolerp    = Easing.PowerIn(0f, 1f, 3f, Mathf2.Unlerp(4f, 4.5f, TimeSinceShow));

        GiftAnimation(trlerp, trtime, tolerp);

        // The duplicate swap happens at 1.2 + 1.83 = 3.03 s, and coins must land by 5 s, which is
        // also when the object is destroyed.
        TowerAnimation(1.2f + 1.83f, trtime, tolerp);
        DetailsAnimation(1.83f, tolerp);
        DTAnimation(5f, 1.2f + 1.83f, tolerp);

        // Fires once, on the frame that crosses 1.73 s: a 0.03 s frame reaching 1.75 s started at
        // 1.72 s, still below the mark.
        if (TimeSinceShow >= 1.73f && TimeSinceShow - Time.deltaTime < 1.73f)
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

        // Black, quickly shown, slowly taken away.
        float bgAlpha   = Easing.PowerOut(0f, 1f, 2f, Mathf2.Unlerp(0f, 1f, TimeSinceShow))
                        * Easing.PowerIn(1f, 0f, 2f, Mathf2.Unlerp(3.8f, 4.7f, TimeSinceShow));
        // The background rises over the first second and fades from 3.8 s to 4.7 s. The flash
        // climbs steeply (power 32) to full at 0.8 s and fades out by 2.5 / 1.2 ≈ 2.08 s. The glow
        // sits at half strength from 0.8 s and fades from 2 s to 5 s.
        SetA(BackgroundQuad, bgAlpha);

        // White, bright, quickly taken away.
        SetA(ForegroundQuad, TimeSinceShow < 0.8f ? Easing.PowerIn( 0f, 1f, 32f, Mathf2.Unlerp(   0f, 0.8f, TimeSinceShow))
                                                  : Easing.PowerOut(1f, 0f,  3f, Mathf2.Unlerp(0.9f, 2.5f / 1.2f, TimeSinceShow)));

        // White, slightly transparent, slowly shown, slowly taken away.
        SetA(GlowQuad, (TimeSinceShow < 0.8f ? 0f : 0.5f) * Easing.PowerInOut(1f, 0f, 3f, Mathf2.Unlerp(2f, 5f, TimeSinceShow)));

        // Destroy when done.
        if (TimeSinceShow > 5f)
        {
            // Destroy is deferred to the end of the frame, so this frame's coin landings still
            // complete.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// DupeTime starts the duplicate text and the coin burst. Coin i lands at Duration - i * 0.1.
    /// </summary>
    void DTAnimation(float Duration, float DupeTime, float tolerp)
    {
        // Coins exist only while this text is active, which requires a duplicate and a time past
        // DupeTime.
        DuplicateText.gameObject.SetActive(TimeSinceShow > DupeTime && Duplicate);
        if (DuplicateText.gameObject.activeSelf)
        {
            // Bubble-eases the text's parent from 2 down to 1 over the first second after
            // DupeTime, times 1 - tolerp so it is gone by 4.5 s.
            DuplicateText.transform.parent.localScale = Vector3.one * Easing.BubbleEase(2f, 1f,0.5f, 5f, Mathf.InverseLerp(0f, 1f, TimeSinceShow - DupeTime)) * (1f - tolerp);

            // If not already created, create visuals.
            if (CoinVisuals == null || CoinVisuals.Length == 0)
            {
                Game Game = Scene.Instance.Game;

                CoinVisuals = new Transform[5];
                for (int i = 0; i < CoinVisuals.Length; ++i)
                {
                    CoinVisuals[i] = UnityExt.Instantiate(Game.CoinPrefab, Pivot, true, true);
                    // Rotate randomly.
                    CoinVisuals[i].localRotation = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.forward);
                }
            }

            for (int i = 0; i < CoinVisuals.Length; ++i)
            {
                if (CoinVisuals[i] == null)
                {
                    continue;
                }

                // Coin i flies during the 0.3 s before Duration - i * 0.1. With Duration 5, coin 0
                // flies from 4.7 s to 5.0 s and coin 4 from 4.3 s to 4.6 s.
                Transform ithCoinTransform  = CoinVisuals[i].transform;
                // Offset in time between coins.
                float stagger               = TimeSinceShow - DupeTime;
                // Ease to one of the end positions.
                float coinErp               = Easing.PowerInOut(0f, 1f, 2f, Mathf.InverseLerp(-0.3f, 0f, TimeSinceShow - (Duration - i * 0.1f)));
                Vector3 itemEndPos          = _CoinEndPositions[i];

                // Coin appears from nothing.
                ithCoinTransform.localScale = Vector3.one * (Easing.PowerOut(0f, 1f, 2f, Mathf.InverseLerp(0f, 0.3f, stagger)) * Mathf.Lerp(1f, 0f, coinErp));

                // Local position of coin counter on UI.
                UIGame uiGame               = Game.Instance.GameUI;
                CameraManager camMgr        = Scene.Instance.CameraManager;
                // Maps the UI coin counter through the UI camera to the screen, back through the
                // overlay camera, then into the coin's parent space, giving the local end point of
                // the flight.
                Vector3 coinEndPos          = camMgr.OverlayCamera.ScreenToWorldPoint(camMgr.UICamera.WorldToScreenPoint(uiGame.TXT_Coins.transform.position));
                Vector3 coinEndPos_local    = CoinVisuals[i].transform.parent.InverseTransformPoint(coinEndPos);
                // Each coin first eases out to its scatter point, later coins taking i * 0.1 s
                // longer, with a bounce lifting it. The flight blend then carries it to the
                // counter while its scale shrinks to zero.
                ithCoinTransform.localPosition = Vector3.Lerp(itemEndPos * Easing.PowerOut(0f, 1f, 2f, Mathf.InverseLerp(0f, 0.5f + i * 0.1f, stagger)) + Vector3.up * Easing.Bounce(1f, 0f, Mathf.Lerp(-0.36363636f, 1f, Mathf.InverseLerp(0f, 0.8f + i * 0.1f, stagger))), coinEndPos_local, coinErp);

                // Coin rotation.
                ithCoinTransform.localRotation = Quaternion.AngleAxis(Time.deltaTime * 180f, Vector3.up) * ithCoinTransform.localRotation;

                // Destroy, increment coins.
                if (coinErp >= 1f)
                {
                    // Each landed coin is destroyed and its slot nulled so the loop skips it, and
                    // one income notification is sent per coin.
                    Destroy(CoinVisuals[i].gameObject);
                    CoinVisuals[i] = null;
                    Scene.Instance.Game.NotifyCoinIncome(1d, -1f, 0.5f);
                }
            }
        }
    }

    /// <summary>
    /// The panel appears after RevealTime, bubble-eases from 0 to 1 over one second, and shrinks
    /// away with tolerp.
    /// </summary>
    void DetailsAnimation(float RevealTime, float tolerp)
    {
        DetailsPanel.gameObject.SetActive((TimeSinceShow > RevealTime));
        DetailsPanel.transform.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 1f, 5f, Mathf.InverseLerp(0f, 1f, TimeSinceShow - RevealTime)) * Mathf.Lerp(1f, 0f, tolerp);
    }

    /// <summary>
    /// Visible once trtime passes 0, the tower's factor eases from 0.4 along a bubble curve, fades
    /// to zero with tolerp and, for duplicates, drops to zero within 0.1 s of DupeTime. TowerType's
    /// show-off scale and offset are both multiplied by it.
    /// </summary>
    void TowerAnimation(float DupeTime, float trtime, float tolerp)
    {
        if (TowerVisuals != null)
        {
            TowerVisuals.gameObject.SetActive((trtime > 0f));
            float trlerp    = Easing.PowerOut(0.4f, Easing.BubbleEase(0.4f, 1f, 0.8f, 5f, Mathf.InverseLerp(0.1f, 1.5f, trtime)), 2f, Mathf.InverseLerp(0f, 0.3f, trtime))
                            * Easing.PowerIn(1f, 0f, 3f, tolerp)
                            * (Duplicate ? Easing.PowerIn(1f, 0f, 3f, Mathf.InverseLerp(-0.1f, 0.1f, TimeSinceShow-DupeTime)) : 1f);
            if (TowerType != null)
            {
                float scale                 = TowerType.ShowOffScale * trlerp;
                TowerVisuals.localScale     = Vector3.one * scale;
                TowerVisuals.localPosition  = TowerType.ShowOffOffset * trlerp;
            }
        }
    }

    /// <summary>
    /// inlerp pulls rotation, scale and offset toward their targets. Scale is 1 until trtime 0 and
    /// reaches 0 at trtime 1. The scale offset lowers the gift by 1 / scale - 1 (1 unit at scale
    /// 0.5) and is skipped at scale 0, and the curve term drops it up to 1.5 units over that
    /// second.
    /// </summary>
    void GiftAnimation(float inlerp, float trtime, float tolerp)
    {
        if (Gift != null)
        {
            float scale                 = Easing.PowerIn(1f, 0f, 3f, Mathf.Clamp01(trtime / 1f))
                                        * Easing.PowerOut(1f, 1.5f, 3f, Mathf.Clamp01(trtime));
            Gift.localRotation          = Quaternion.Lerp(Gift.localRotation, Quaternion.AngleAxis(20f, Vector3.right) * Quaternion.AngleAxis(10f, Vector3.forward), inlerp);
            Gift.localScale             = Vector3.Lerp(Gift.localScale, Vector3.one * scale, inlerp);
            Gift.localPosition          =               Vector3.Lerp(Gift.localPosition, ShowOffOffset * (1f - tolerp), inlerp) // Reveal offset.
                                        + (scale > 0f ? Vector3.down * ((1f / scale) - 1f) : Vector3.zero)  // Scale offset.
                                        + Vector3.up * Easing.PowerIn(0f, -1.5f, 2f, Mathf.InverseLerp(0f, 1f, trtime))    // Animation curve.
                                        + Vector3.zero;

            // Play our animation...
            Animation anim              = Gift.GetComponentInChildren<Animation>();
            if (anim != null)
            {
                // Once trtime passes 0, switches to the Open state's clip and plays it; when that
                // clip is named Open, later frames skip this block and never restart it.
                if (anim.clip == null || anim.clip.name != ("Open"))
                {
                    // Has begun animation.
                    if (trtime > 0f)
                    {
                        AnimationState state    = anim["Open"];
                        if (state != null)
                        {
                            anim.clip           = state.clip;
                            anim.Play();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scatter targets in Pivot space, one per coin, reached by easing out from the origin.
    /// </summary>
    static readonly Vector3[] _CoinEndPositions = new Vector3[]
    {
        new Vector3(-0.2f, -0.5f, 0f),
        new Vector3( 0.7f, -0.2f, 0f),
        new Vector3( 0.3f,  0.2f, 0f),
        new Vector3(-0.7f,  0.1f, 0f),
        new Vector3(-0.3f,  0.6f, 0f)
    };

    public void OnDestroy()
    {
        // The quads' material copies made by SetA are not destroyed with the object.
        foreach (var ren in new Renderer[] { BackgroundQuad, ForegroundQuad, GlowQuad })
            if (ren != null)
                Destroy(ren.material);
    }

    /// <summary>
    /// Sets red, green, blue and alpha all to a.
    /// </summary>
    void SetAPremult(Renderer ren, float a)
    {
        if (ren == null)
        {
            return;
        }
        ren.material.color          = Color.white * a;
    }

    void SetA(Renderer ren, float a)
    {
        if (ren == null)
        {
            return;
        }
        // A quad at zero alpha is deactivated so it is not drawn; reading ren.material gives this
        // renderer its own material instance.
        ren.gameObject.SetActive(a > 0f);

        Color col                   = ren.material.color;
        col.a                       = a;
        ren.material.color          = col;
    }
}
