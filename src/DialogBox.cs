/*
 * The base for animated dialogs. Show and Hide stamp real-time clocks, so timeScale does not
 * affect them, and Update drives the scale and background-dim animations from those clocks. Shown
 * boxes are kept in a static list ordered by sibling index, so the last entry is the foreground
 * box. Once hidden for 0.4 s, the box deactivates its GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogBox : MonoBehaviour
{
	public RectTransform BoxTransform;
	public float TimeSinceShown { get { return Time.realtimeSinceStartup - showTime; } }
	public float TimeSinceHidden { get { return Time.realtimeSinceStartup - hideTime; } }
	/// <summary>
	/// showTime starts at -1 and hideTime at 0, so a box that was never shown counts as not
	/// showing.
	/// </summary>
	public bool IsShowing { get { return showTime >= hideTime; } }
	public bool IsForeground { get { return DialogBox.dialogBoxes.Count > 0 && DialogBox.dialogBoxes[DialogBox.dialogBoxes.Count-1] == this; } }
	public static bool IsAnyVisible { get { return DialogBox.dialogBoxes.Count>0; } }

	private float showTime = -1;
	private float hideTime;

	public AudioSourceRandomizer Audio_Show;
	public AudioSourceRandomizer Audio_Hide;

	private Image background;

	public void Awake()
	{
		background = GetComponent<Image>();
	}

	public float GetActivation(float inTime = 1, float outTime = 1, float inDelay = 0, float outDelay = 0)
	{
		float In = Mathf.Clamp01((TimeSinceShown - inDelay) / Mathf.Max(inTime, 0.01f));
		float Out = Mathf.Clamp01((TimeSinceHidden - outDelay) / Mathf.Max(outTime, 0.01f));
		// While showing, TimeSinceHidden is old and Out is 1, so the result is In. After hiding,
		// In is usually 1 and the result is 1-Out. For example, 0.15 s into a 0.3 s fade-in the
		// result is 0.5.
		return IsShowing ? In + (1 - Out) : In + (0 - Out);
	}

	[ContextMenu("Show")]
	public virtual void Show()
	{
		showTime = Time.realtimeSinceStartup;
		gameObject.SetActive(true);
		// Calling Update here applies the first animation frame before the box is drawn.
		Update();
		if (Audio_Show != null) Audio_Show.Play();
		Scene.Instance.TimeQuality.Require(0, 0.5f);

		PruneDLGBoxes();
		// A box shown again is taken out first, so it is listed once.
		dialogBoxes.Remove(this);
		int i = 0;
		for (; i < dialogBoxes.Count; i++)
		{
			// Each box is inserted before the first box that is later among siblings, so list
			// order matches draw order.
			if (transform.GetSiblingIndex() < dialogBoxes[i].transform.GetSiblingIndex())
			{
				break;
			}
		}
		dialogBoxes.Insert(i, this);
	}

	[ContextMenu("Hide")]
	public virtual void Hide()
	{
		if (!IsShowing) return;
		if (Audio_Hide != null) Audio_Hide.Play();
		hideTime = Time.realtimeSinceStartup;
		// Pulling showTime below hideTime keeps IsShowing false even when the box is hidden in the
		// same instant it was shown.
		showTime = Mathf.Min(showTime, hideTime - 0.01f);
		Scene.Instance.TimeQuality.Require(0, 0.3f);
		dialogBoxes.Remove(this);
	}

	private static List<DialogBox> dialogBoxes = new List<DialogBox>();

	public virtual void UpdateBackgroundDim()
	{
		if (background != null)
		{
			Color c = background.color;
			c.a = Mathf.Lerp(0, 0.5f, GetActivation(0.3f, 0.4f, 0, 0));
			background.color = c;
		}
	}

	public virtual void UpdateAnimation()
	{
		BoxTransform.localScale =
			Vector3.one *
			(IsShowing
				? (Easing.BubbleEase(0, 1, 1,       3, Mathf2.Unlerp(0, 0.8f, TimeSinceShown)))
				: (Easing.PowerIn   (1, 0,       3, Mathf2.Unlerp(0, 0.25f, TimeSinceHidden))));
	}

	public void Update()
	{
		UpdateAnimation();
		UpdateBackgroundDim();

		// 0.4 s covers the 0.25 s shrink and the 0.4 s dim fade before deactivating.
		if (!IsShowing && TimeSinceHidden > 0.4f) gameObject.SetActive(false);
	}

	public static void PruneDLGBoxes()
	{
		for (int i=0;i<dialogBoxes.Count;i++)
		{
			if (dialogBoxes[i] == null)
			{
				// Decrementing i after RemoveAt keeps the next entry from being skipped. The null
				// test also catches destroyed boxes through Unity's overloaded equality.
				dialogBoxes.RemoveAt(i--);
			}
		}
	}
}
