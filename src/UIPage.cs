using UnityEngine;

/// <summary>
/// A navigable screen. The timing follows DialogBox: real time, so pages animate while the game is
/// paused, and a page that was never activated reports inactive.
/// </summary>
public class UIPage : MonoBehaviour
{
	public GUIManager Manager;

	public float TimeSinceActivation { get { return Time.realtimeSinceStartup - activationTime; } }
	public float TimeSinceDeactivation { get { return Time.realtimeSinceStartup - deactivationTime; } }
	public bool IsActive { get { return activationTime >= deactivationTime; } }

	private float activationTime = -1;
	private float deactivationTime;

	/// <summary>
	/// A page placed under its manager finds it here; any other page needs Manager set.
	/// </summary>
	public void Awake()
	{
		if (Manager == null)
		{
			Manager = GetComponentInParent<GUIManager>();
		}
	}

	public float GetActivation(float inTime = 1, float outTime = 1, float inDelay = 0, float outDelay = 0)
	{
		float In = Mathf.Clamp01((TimeSinceActivation - inDelay) / Mathf.Max(inTime, 0.01f));
		float Out = Mathf.Clamp01((TimeSinceDeactivation - outDelay) / Mathf.Max(outTime, 0.01f));
		// While active this is the fade-in. After deactivation it falls from In to 0.
		return IsActive ? In + (1 - Out) : In + (0 - Out);
	}

	public virtual void Activate()
	{
		activationTime = Time.realtimeSinceStartup;
		gameObject.SetActive(true);
	}

	public virtual void Deactivate()
	{
		Deactivate_NoDisable();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Marks the page inactive but leaves its object enabled, for pages that animate out.
	/// </summary>
	public void Deactivate_NoDisable()
	{
		deactivationTime = Time.realtimeSinceStartup;
		// Keeps activationTime before deactivationTime, so IsActive turns false even when both
		// happen in the same frame.
		activationTime = Mathf.Min(activationTime, deactivationTime - 0.01f);
	}

	public void NavigateToSelf()
	{
		Manager.Navigate(this, false);
	}

	/// <summary>
	/// Called on the active page: the next page takes its place in the history, so going back from
	/// it skips this one.
	/// </summary>
	public void NavigateSwap(UIPage page)
	{
		Manager.Navigate(page, true);
	}

	/// <summary>
	/// Returns from the active page to the page it was opened from.
	/// </summary>
	public void NavigateBack()
	{
		UIPage back = Manager.GetBackPage(this);
		if (Manager.Active == this && back != null)
		{
			// Back to Earth goes through UIGame, so the world objects follow the game page.
			if (back is UIGEarth) ((UIGEarth)back).GameUI.NavigateToEarth();
			else Manager.Navigate(back, false);
		}
	}

	/// <summary>
	/// Returns true if the back press was used: the active page goes back to the page it was
	/// opened from. The start page has nowhere to go back to.
	/// </summary>
	public virtual bool SendBack()
	{
		if (Manager.Active != this || Manager.GetBackPage(this) == null)
		{
			return false;
		}
		NavigateBack();
		return true;
	}
}
