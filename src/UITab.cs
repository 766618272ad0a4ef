/*
 * Base class for a tab page. On activation it swaps the tab button to its selected sprite, shows
 * the tab image, and reports the tab's char id to the game UI. On deactivation it restores the
 * sprite and refreshes the notification icon. Update sets the image alpha from the activation
 * level and switches the object off 0.4 s after deactivation. Subclasses override
 * UpdateNotificationIcon.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UITab : UIPage {
    #region Variables

    public UIGEarth GameUI;
    public char TabId;

    public Button TabButton;
    public Sprite NormalSprite;
    public Sprite SelectedSprite;

    public Image TabImage;

    public RectTransformInfo RTInfo;
    public UINotificationIcon ICO_Notification;

    #endregion

    #region Unity Methods

    public void Awake() {
        base.Awake();
        RTInfo = new RectTransformInfo(GetComponent<RectTransform>());
    }

    #endregion

    #region Custom Methods

    public override void Activate() {
        if (GameUI != null) {
            GameUI.NotifyKonami(TabId);
        }

        if (SelectedSprite != null) {
            // The button's current sprite is saved on the first activation so Deactivate can
            // restore it.
            if (NormalSprite == null) { NormalSprite = (TabButton.targetGraphic as Image).sprite; }
            (TabButton.targetGraphic as Image).sprite = SelectedSprite;
        }
        TabImage.gameObject.SetActive(true);
        base.Activate();
        if (ICO_Notification != null) { ICO_Notification.gameObject.SetActive(false); }
        Scene.Instance.TimeQuality.Require(0, 0.5f);
    }

    public override void Deactivate() {
        // When the newly active page is the game UI or another tab, the object stays enabled so
        // Update can fade it out.
        if (Manager.Active is UIGEarth || Manager.Active is UITab) { Deactivate_NoDisable(); }
        else { base.Deactivate(); }

        if (NormalSprite != null) {
            (TabButton.targetGraphic as Image).sprite = NormalSprite;
            if (ICO_Notification != null) { UpdateNotificationIcon(); }
        }
        Scene.Instance.TimeQuality.Require(0, 0.5f);
    }

    public void OnEnable() {
        TabImage.gameObject.SetActive(true);
        var cm = Scene.Instance != null ? Scene.Instance.CameraManager : null;
        if (cm != null) { Scene.Instance.CameraManager.NotifyClearRequired(true); }
    }
    public void OnDisable() {
        TabImage.gameObject.SetActive(false);
        var cm = Scene.Instance != null ? Scene.Instance.CameraManager : null;
        if (cm != null) { Scene.Instance.CameraManager.NotifyClearRequired(false); }
    }

    public void Update() {
        var col = TabImage.color;
        col.a = GetActivation(0.1f, 0.1f, 0.1f, 0);
        TabImage.color = col;
        // Waits 0.4 s after deactivation so the fade can finish before the object is switched off.
        if (!IsActive && TimeSinceDeactivation > 0.4f) {
            gameObject.SetActive(false);
        }
    }

    public void NavigateToSelf() {
        if (IsActive) { return; }
        // Moving from one tab to another goes through the active tab's NavigateSwap.
        if (Manager.Active is UITab) { Manager.Active.NavigateSwap(this); }
        else { base.NavigateToSelf(); }
    }

    public virtual void UpdateNotificationIcon() { }
    #endregion
}
