/*
 * Base for the Earth and Alien pages. It finds the parent UIGame, plays tab sounds, keeps the page
 * behind an opened tab or the menu, and dims it by tab progress.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIGamePage : UIPage
{
    [NonSerialized]
    public UIGame GameUI;
    
    public RectTransform TopBar;

    public Image IMG_Dim;

    public void Awake()
    {
        base.Awake();

        GameUI = GetComponentInParent<UIGame>();
    }

    public override void Activate()
    {
        base.Activate();
        if (Manager.LastActive is UITab)
        {
            GameUI.TabCloseAudio.PlayOrNull();
        }
    }
    public override void Deactivate()
    {
        // Leaving for a tab or the menu plays the open sound and skips base.Deactivate.
        if (Manager.Active is UITab || Manager.Active is UIMenu)
        {
            GameUI.TabOpenAudio.PlayOrNull();
            Deactivate_NoDisable();
        }
        else
        {
            base.Deactivate();
        }
    }

    public void NotifyActivation(float tabActiv)
    {
        // Dim alpha rises as tabActiv falls from .4 to 0.
        IMG_Dim.color = new Color(0, 0, 0, Mathf2.Unlerp(.4f, 0, tabActiv));
        IMG_Dim.gameObject.SetActive(IMG_Dim.color.a > 0 && tabActiv > .01f);
        TopBar.gameObject.SetActive(tabActiv > .01f);
    }
}
