/*
 * Adds code redemption, purchase restore and static helpers for buy buttons and prerequisite
 * panels to the shop tab. SubmitCode normalises the typed text and tries three things in order:
 * the commands in CheckCodeField, then the day-based R codes, then the purchase manager's code
 * items. It reports each result through the dialog fields. RefreshList shows the restore and code
 * panels by platform before the base rebuild, and GetNotificationHash adds the active store
 * actions to the base badge hash. LateUpdate hides the HideIfDialog objects while any dialog is
 * open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class UISInApp : UIShop {
    public InputField CodeField;
    public DLG_MessageBox DLG_RestoreFailed;
    public DLG_MessageBox DLG_CodeDialog;
    public DLG_MessageBox DLG_CodeFailedDialog;

    public RectTransform RestorePurchasesPanel;
    public RectTransform CodePurchasesPanel;

    public UIStoreAction StoreAction_Review;
    public UIStoreAction StoreAction_MoreGames;
    public UIStoreAction StoreAction_2Coins;
    public UIStoreAction StoreAction_Welcome;
    public UIStoreAction StoreAction_Facebook;
    public UIStoreAction StoreAction_Twitter;
    public RectTransform StoreAction_Spacer;

    public GameObject[] HideIfDialog;

    public const float PrereqPanelOffset = 40f;

    public override void RefreshList()
    {
        // The restore panel follows the purchase manager's per-platform check, while the code
        // entry panel is hidden only on iPhone and macOS players.
        RestorePurchasesPanel.gameObject.SetActive(PurchaseManager.PlatformSupportsRestore(Application.platform));
        CodePurchasesPanel.gameObject.SetActive(Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.OSXPlayer);

        base.RefreshList();
    }

    /// <summary>
    /// Builds three letters from the id, each an offset from 'A' modulo 25, so only A to Y appear.
    /// For id 100: 102 % 25 = 2 gives C, 50 % 25 = 0 gives A, 33 % 25 = 8 gives I, so the result is
    /// "CAI".
    /// </summary>
    string GenCode(int id) {
        return ""+(char)('A' + (id + 2) % 25) + (char)('A' + (id / 2) % 25) + (char)('A' + (id / 3) % 25);
    }

		public static bool CheckCodeField(string text) {
			// Normalising here as well lets callers pass raw text, so matching ignores case and
			// surrounding whitespace.
			text = text.Trim().ToUpperInvariant();
			// Returning true marks the text as a command, so SubmitCode stops before treating it
			// as a purchase code.
			switch (text) {
			case "ADTEST":
				AdvertManager.ToggleTestMode();
				Scene.Instance.Game.ShowMessage("AdTest", "Test mode set to " + AdvertManager.GetTestMode());
				return true;
			case "DVLMD":
				Scene.Instance.Settings.SetDvlMode(!Scene.Instance.Settings.GetDvlMode());
				return true;
			case "GFINISH":
				Scene.Instance.Game.Tutorial.DLG_CastleFusion.Show();
				return true;
			default:
				return false;
			}
		}

    public void SubmitCode() {
        string text = CodeField.text;
        if(text == null) text = string.Empty;
        text = text.Trim().ToUpperInvariant();

		if (CheckCodeField(text)) {
			return;
		}

        // Accepts "R" plus the GenCode of the day-of-year for days from ten days ago to two days
        // ahead. The loop starts at now minus 10 days and steps one day at a time; now plus 3 days
        // exceeds the 2.5-day bound, so 13 days are checked.
        if(text.StartsWith("R")) { //Reset code
            DateTime now = DateTime.Now;
            DateTime min = now - TimeSpan.FromDays(10);
            DateTime max = now + TimeSpan.FromDays(2.5);

            for(DateTime day = min; day <= max; day += TimeSpan.FromDays(1)) {
                string expected = "R" + GenCode(day.DayOfYear);

                // The first matching day resets through ResetTimeCheated and returns, so a reset
                // code is never looked up as a purchase code.
                if(text == expected) {
                    Game.ResetTimeCheated();
                    DLG_CodeDialog.Show("Success", "Time reset complete.");
                    return;
                }
            }

            // Writes today's code into the field. Execution then continues into the code-item
            // lookup below.
            if(text == "RGET") {
                CodeField.text = "R" + GenCode(now.DayOfYear);
            }
        }

        PurchaseManager pm = Scene.Instance.Purchases;

        // Any text left over is treated as a purchase code and looked up on the purchase manager.
        Item_IAP item = pm.GetCodeItem(text);
        if(item != null) {
            // The item is granted only while AvailableForPurchase. NotifyPurchase receives "code"
            // as the currency, and the analytics event records the typed text.
            if(item.AvailableForPurchase) {
                DLG_CodeDialog.Show("Success", "You have successfully unlocked content!");
                #pragma warning disable
                Analytics.CustomEvent("Code", new Dictionary<string, object> {{"code", text}});
                #pragma warning restore
                pm.NotifyPurchase(item, "code", null);
            } else {
                DLG_CodeDialog.Show("Code used", "This item has already been unlocked.");
            }

            // The field is cleared both when the item is granted and when it was already unlocked.
            CodeField.text = string.Empty;
        } else {
            // Non-empty text gets a typo hint. Empty text suggests the BONUS5 code until that code
            // item's PurchaseCount is non-zero, then falls back to a generic hint.
            DLG_CodeFailedDialog.Show("Invalid code", !string.IsNullOrEmpty(text) ? "The code entered may be typed incorrectly." : pm.GetCodeItem("BONUS5").PurchaseCount == 0 ? "Try BONUS5" : "Looking for more codes? See if you can find them online.");
        }
    }

    public void RestorePurchases() {
        if(!Scene.Instance.Purchases.RestorePurchases()) {
            // Shown only when the purchase manager reports failure. The first matching reason is
            // used: unsupported platform, then purchasing not initialised, then a generic error.
            DLG_RestoreFailed.Show("Restore failed", 
                !PurchaseManager.PlatformSupportsRestore(Application.platform) ? "Cannot restore purchases on " + Application.platform : 
                !Scene.Instance.Purchases.IsPurchasingInitialised() ? "Check your internet connection and try again" :
                    "An error occured, try again later"
            );
        }
    }

        public void OpenTwitterFailedCode() {
            UIMenu.OpenTwitter("code");
        }
        
    public static void UpdateGlow(Transform glowTransform, bool enabled) {
        if(glowTransform != null) {
            glowTransform.gameObject.SetActive(enabled);
            var glow = glowTransform.GetComponent<Image>();
            // t cycles from 0 to 1 every two seconds. Alpha starts at 0.4 and peaks at 1.0 when t
            // is 0.25, because the square root gives 0.5 and the cosine gives -1. It then falls
            // back to 0.4 over the remaining 1.5 seconds.
            float t = (Time.time / 2f) % 1f;
            glow.color = glow.color.SetA(0.7f - 0.3f * Mathf.Cos(2 * Mathf.PI * Mathf.Sqrt(t)));
        }
    }

    /// <summary>
    /// Passed by ref so each caller keeps its button's original colour between calls.
    /// </summary>
    public struct BuyButtonData {
        public Color NormalColor;
    }

    public static void UpdateBuyButtonEnabled(Button button, string currency, bool complete, bool canBuy, ref BuyButtonData data) {
        bool noCost = (currency == "claim" || currency == "free");

        // The cast throws if the button's target graphic is not an Image.
        Image buttonImage = (Image)button.targetGraphic;
        // A default struct holds Color.clear, so the first call records the button's current
        // colour as its normal colour.
        if(data.NormalColor == Color.clear) {
            data.NormalColor = buttonImage.color;
        }

        buttonImage.color = complete ? new Color(0.5f, 1f, 0.5f, 0.5f) : //Green when completed
                            noCost ? new Color(1, 0.95f, 0.8f, 1) : //Yellow when free
                            canBuy ? data.NormalColor : //leave as default if can afford otherwise, otherwise grey it out when cannot afford
                            new Color(1, 0.3f, 0.3f, 0.5f); //Red when cannot purchase;

        // Only completed buttons are disabled; unaffordable ones stay clickable and only change
        // colour.
        button.interactable = !complete;
    }

    public static void UpdateBuyButton(Button button, Text text, Image ico, ColorBlock initialColours, string currency, bool complete, bool canBuy, Sprite icon, ref BuyButtonData data) {
        UpdateBuyButtonEnabled(button, currency, complete, canBuy, ref data);

        //Update icon status
        bool iconNow = false;
        // A completed item never shows an icon. Otherwise the given sprite is assigned and shown
        // only when it is non-null.
        if(complete) {
            iconNow = false;
        } else {
            ico.sprite = icon;
            iconNow = ico.sprite != null;
        }
        // Layout changes only when icon visibility flips. With an icon, the text starts 108 units
        // right and aligns left; without one, it fills the button and centres.
        if(iconNow != ico.enabled) {
            ico.enabled = iconNow;
            text.rectTransform.offsetMin = iconNow ? new Vector2(108, 0) : Vector2.zero;
            text.alignment = iconNow ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;
        }

    }

    /// <summary>
    /// Nests prevTrans inside transform, stretched to fill it with zero offsets, at sibling index 1
    /// so it sits after child 0.
    /// </summary>
    public static void AppendPrevious(RectTransform prevTrans, RectTransform transform) {
        prevTrans.SetParent(transform, false);
        prevTrans.anchorMin = new Vector2(0, 0);
        prevTrans.anchorMax = new Vector2(1, 1);
        prevTrans.offsetMin = new Vector2(0, 0);
        prevTrans.offsetMax = new Vector2(0, 0);
        prevTrans.SetSiblingIndex(1);
    }

    /// <summary>
    /// plerp runs from 0 to 1; every lerp is unclamped, so values outside that range extrapolate.
    /// </summary>
    public static void UpdatePrereqPanel(float plerp, RectTransform prevTrans, RectTransform prevPanelTrans, RectTransform panelTrans) {
        //Unshift panel, then scale prev

        //Unshift
        if(prevPanelTrans.offsetMin.x > 0) {
            // The left edge moves from PrereqPanelOffset (40) to 0, and both offsets shift by the
            // same amount so the width stays fixed. At plerp 0.5 with offsetMin.x at 40, newXMin
            // is 20 and both edges move by -20. Once the edge reaches 0, the guard skips this
            // step.
            float newXMin = Mathf.LerpUnclamped(PrereqPanelOffset, 0, plerp);
            float diffXMin = newXMin - prevPanelTrans.offsetMin.x;
            prevPanelTrans.offsetMin += new Vector2(diffXMin, 0);
            prevPanelTrans.offsetMax += new Vector2(diffXMin, 0);
        }

        //Scale and hue out
        float tmin = 0.8666667f;
        // The previous item shrinks from full size to 0.8666667 at plerp 1, while its panel image
        // shifts from grey to green.
        prevTrans.localScale = Vector3.one * Mathf.LerpUnclamped(1, tmin, plerp);
        var prevImage = prevPanelTrans.GetComponent<Image>();
        if(prevImage != null) {
            prevImage.color = Color.LerpUnclamped(new Color(0.8f, 0.8f, 0.8f, 1f), new Color(107/255f, 1f, 114f/255f, 1f), plerp);
        }

        //Hue out new
        panelTrans.anchorMin = Vector2.LerpUnclamped(new Vector2(1f, 0f), new Vector2(0f, 0f), plerp);
        // With anchorMin above, the new panel starts one full parent width to the right (x anchors
        // 1 to 2) and slides in to fill the parent (0 to 1) at plerp 1.
        panelTrans.anchorMax = Vector2.LerpUnclamped(new Vector2(2f, 1f), new Vector2(1f, 1f), plerp);
    }

    public void LateUpdate() {
        // Every frame the HideIfDialog objects are set inactive while any dialog is visible and
        // active again otherwise.
        bool any = DialogBox.IsAnyVisible;

        for(int i = 0; i < HideIfDialog.Length; i++) {
            var view = HideIfDialog[i];
            // The loop stops at the first object already in the target state, so later entries are
            // switched only together with earlier ones.
            if(view.activeSelf != any)
                break; //We already changed it for a previous modal.

            view.SetActive(!any);
        }
    }

    protected override int GetNotificationHash() {
        var hash = base.GetNotificationHash();

        // Each of these three store actions that is active adds one to the base hash, so the badge
        // changes when one becomes active. The Welcome, Facebook and Twitter actions do not count.
        if(StoreAction_Review != null && StoreAction_Review.IsActive) {
            hash++;
        }

        if(StoreAction_MoreGames != null && StoreAction_MoreGames.IsActive) {
            hash++;
        }

        if(StoreAction_2Coins != null && StoreAction_2Coins.IsActive) {
            hash++;
        }

        return hash;
    }
}
