using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Page navigation. Exactly one page is Active at a time. The history runs from the start page to
/// the active one: going to a page already in it returns there, a swap replaces the top page, and
/// any other move adds the new page on top. The back key (Android's back is Escape) calls SendBack.
/// </summary>
public class GUIManager : MonoBehaviour
{
	/// <summary>
	/// Activated when the manager is first enabled, before any Start, so the game pages can tell
	/// which of them was shown most recently from the first frame.
	/// </summary>
	public UIPage StartPage;

	public UIPage Active { get; private set; }
	public UIPage LastActive { get; private set; }

	private readonly List<UIPage> history = new List<UIPage>();

	public void OnEnable()
	{
		if (Active == null && StartPage != null)
		{
			if (StartPage.Manager == null) StartPage.Manager = this;
			Navigate(StartPage, false);
		}
	}

	public virtual void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			SendBack();
		}
	}

	public virtual void SendBack()
	{
		if (Active != null)
		{
			Active.SendBack();
		}
	}

	/// <summary>
	/// Called after every page change, once the new page is activated. The first page shown has
	/// no transition.
	/// </summary>
	public virtual void NotifyTransition(UIPage oldPage, UIPage newPage)
	{
	}

	/// <summary>
	/// Active is switched before the old page deactivates, so both pages can read where the move
	/// goes (Active) and where it comes from (LastActive).
	/// </summary>
	public void Navigate(UIPage page, bool swap)
	{
		if (page == null || page == Active) return;

		int at = history.IndexOf(page);
		if (at >= 0)
		{
			history.RemoveRange(at + 1, history.Count - at - 1);
		}
		else
		{
			if (swap && history.Count > 0) history.RemoveAt(history.Count - 1);
			history.Add(page);
		}

		UIPage oldPage = Active;
		LastActive = oldPage;
		Active = page;

		if (oldPage != null) oldPage.Deactivate();
		page.Activate();

		if (oldPage != null) NotifyTransition(oldPage, page);
	}

	/// <summary>
	/// The page below the given one in the history, or null for the start page or a page not in it.
	/// </summary>
	public UIPage GetBackPage(UIPage page)
	{
		int at = history.IndexOf(page);
		return at > 0 ? history[at - 1] : null;
	}
}
