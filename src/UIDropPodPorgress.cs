/*
 * Moves a rocket icon along a track to show how close the next box drop is in stage 0. The rocket
 * steps between evenly spaced points and is scaled and faded within each step. A graphic pulses
 * while the dropper is stopped.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDropPodPorgress : MonoBehaviour 
{	
	#region Public Variables

    public UIGEarth GameUI;
    public Image Rocket;
    public Track Track;
    public Graphic FullGraphic;

	#endregion
	
	#region Public Functions

    private void Update()
    {
        Game game = GameUI.Game;

        Stage stage = game.Stages[0];
        bool enabled = stage != null && stage.BoxDropper != null && stage.BoxDropper.enabled;
        if (enabled)
        {
            BoxSpawner dropper = stage.BoxDropper;

            float value = Mathf.Clamp01(dropper.GetTimeTillDrop() / dropper.Drop.Interval);
            // Shifts the cycle by 0.18 for a 5-second interval and wraps it past 1, so 2.5 s left
            // of 5 gives 0.68 before the inversion.
            value += 0.18f * (5 / dropper.Drop.Interval);
            if (value > 1) value -= 1;
            value = 1 - Mathf2.Unlerp(0, 1, value);

            // Update fill
            float pos = Track.Length * Mathf2.Unlerp(0, 0.95f, value);

            // The last whole step before the end, with steps every 1/0.03 units: a length of 200
            // gives 5/0.03, about 166.7.
            float max = (Mathf.Floor(Track.Length * 0.03f) - 1) / 0.03f;
            if (pos > max)
            {
                value = (pos - max) / (Track.Length - max);
                pos = Easing.PowerIn(max, Track.Length, 4, Mathf2.Unlerp(0, 1, value));
            }
            else
            {
                pos *= 0.03f;
                float posP = Mathf.Floor(pos);
                value = pos - posP;
                // Snaps 85% toward the step start, so 110 (3.3 steps) becomes 101.5, and value 0.3
                // is the progress inside the step.
                pos = Mathf.Lerp(pos, posP, .85f) / 0.03f;
            }

            // Update Transform
            Rocket.transform.position = Track.GetPositionAt(pos);
            Rocket.transform.localRotation = Quaternion.LookRotation(Vector3.forward, Vector3.Cross(Vector3.forward, Track.GetDirectionAt(pos))) * Quaternion.identity;
            if (pos > max)
            {
                Rocket.transform.localScale = Vector3.one * Easing.PowerOut(0, 1, 3, Mathf2.Unlerp(.08f, .18f, value) * Mathf2.Unlerp(1, .3f, value));
            }
            else
            {
                Rocket.transform.localScale = Vector3.one * Easing.PowerOut(0, 1, 3, Mathf2.Unlerp(.08f, .18f, value) * Mathf2.Unlerp(1, .8f, value));
            }

            // Update Alpha
            Color rocketCol = Rocket.color;
            rocketCol.a = Mathf2.Unlerp(0, 0.05f, value) * Mathf2.Unlerp(1, 0.95f, value);
            Rocket.color = rocketCol;

            // Full graphic
            FullGraphic.gameObject.SetActive(dropper.IsStopped());
            if (FullGraphic.gameObject.activeInHierarchy)
            {
                float phase = -dropper.Drop.TimeTill;
                // Fades in over half a second past the due time, then swings between 0.1 and 0.5
                // alpha about every two seconds.
                FullGraphic.color = FullGraphic.color.SetA(Mathf2.Unlerp(0, .5f, phase) * Mathf.Lerp(.1f, .5f, .5f-.5f*Mathf.Cos(phase * 3.14f)));
            }
        }
	}

	#endregion
}
