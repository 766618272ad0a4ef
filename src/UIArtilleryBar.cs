/*
 * Drives a merge-charged bonus bar. Each frame it fills the bar by the merges counted since the
 * last bonus. Once MergePerBonus merges have built up, it enables the button and animates the
 * button, its label and a pulse ring. Invoke fires the bonus and moves the starting count up to
 * the current total, which empties the bar through a fade-out and reset. Serialize saves and
 * restores that starting count.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIArtilleryBar : MonoBehaviour 
{	
	#region Public Variables

    public UIGEarth GameUI;
    public RectTransform FillRect;
    public Image FillColour;

    public Button BTN_Invoke;
    public Text  TXT_Invoke;
    public Image IMG_Pulse;

    public int MergePerBonus = 50;

	#endregion

	#region Private Variables

    private int startMerges = 0;
    private float interactChangeTime = 0;

	#endregion

	#region Public Properties

	public Game Game
	{
		get { return GameUI.Game; }
	}

	#endregion

	#region Public Functions

	public void Awake()
	{

	}

	public void Update()
	{
        Vector2 anchorMax = FillRect.anchorMax;
        Color fillColour = FillColour.color;

        int mergesSince = Game.Stats.TotalMerges - startMerges;
        // Lerp clamps its fraction, so 25 of 50 merges gives 0.505, and anything past 50 stays at
        // 1.
        float fillX = Mathf.Lerp(0.01f, 1f, (float)mergesSince / (float)MergePerBonus);
        // After Invoke the target drops far below the current width, so the fill runs on to full
        // width while fading out instead of shrinking back.
        bool flashing = fillX < anchorMax.x - .5f;
        if (flashing) fillX += 1;

        // Animate fill opacity and width
        fillColour.a = Easing.PowerEase(fillColour.a, flashing ? 0 : 1, 2, Time.deltaTime * 2);
        anchorMax.x = Mathf.Clamp01(Easing.PowerEase(anchorMax.x, fillX, 3, Time.deltaTime * 2));

        // Reset fill once it has faded out
        if (anchorMax.x >= 1 && fillColour.a == 0)
        {
            anchorMax.x = 0;
        }

        // Update fill anchors
        FillRect.anchorMax = anchorMax;
        FillColour.color = fillColour;

        // Update button state
        bool shouldActivate = mergesSince >= MergePerBonus && Game.StageId < 3;
        if (BTN_Invoke.interactable != shouldActivate)
        {
            BTN_Invoke.interactable = shouldActivate;
            // Recorded so that the slide and the label fade ease in over half a second from the
            // change.
            interactChangeTime = Time.time;
        }

        // Update visual
        float timeSinceChange = Time.time - interactChangeTime;
        float transition = Easing.StatefulPowerInOut(timeSinceChange, Time.deltaTime, .5f, 2);

        RectTransform rt = (RectTransform)BTN_Invoke.transform;
        Vector2 pos = rt.offsetMin;
        pos.y = Mathf.Lerp(pos.y, shouldActivate ? -32 : 0, transition);
        rt.offsetMin = pos;

        TXT_Invoke.color = TXT_Invoke.color.SetA(Mathf.Lerp(TXT_Invoke.color.a, shouldActivate ? 1 : 0, transition));
        TXT_Invoke.enabled = TXT_Invoke.color.a > 0;

        IMG_Pulse.enabled = BTN_Invoke.interactable;
        if (IMG_Pulse.enabled)
        {
            // Loops every half second, growing the ring by 20 units on each side.
            float pulseTransition = Mathf.Repeat(timeSinceChange / .5f, 1f);

            RectTransform pulseRT = IMG_Pulse.rectTransform;
            pulseRT.offsetMin = Vector2.Lerp(Vector2.zero, new Vector2(-20, -20), pulseTransition);
            pulseRT.offsetMax = Vector2.Lerp(Vector2.zero, new Vector2(20, 20), pulseTransition);
            IMG_Pulse.color = Color.white * (Mathf2.Unlerp(1, .3f, pulseTransition) * Mathf2.Unlerp(0, .3f, pulseTransition));
        }
	}

    public void Invoke()
    {
        Game.DropAsteroidBonus();
        startMerges = Game.Stats.TotalMerges;
    }

    public static void Serialize(Serializer serializer, UIArtilleryBar bar)
    {
        // Data older than version 6 carries no count, so startMerges is left as it is.
        if (serializer.Version >= 6)
        {
            int startMerges = bar != null ? bar.startMerges : 0;
            if (serializer.Serialize(ref startMerges))
            {
                if (bar != null)
                    bar.startMerges = startMerges;
            }
        }
    }
	#endregion
}
