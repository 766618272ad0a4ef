/*
 * Animates a starter-pack dialog and buys its product. While it is shown, the title eases in over
 * the first 0.3 seconds, the content opens over the next 0.4 seconds, and the content fades in
 * from 0.5 to 0.7 seconds. After Hide, both shrink within 0.25 seconds and the object is disabled
 * once 0.4 seconds have passed. Buy asks the purchase manager for the product with this dialog as
 * receiver, and NotifyIncome plays the coin reward and closes the dialog.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class UIStarterPackOffer : DialogBox, IInterceptUpgrade
{
    public RectTransform RT_Content;
    public CanvasGroup Group_Content;

    public RectTransform RT_Title;
    public Text TXT_Cost;

    public Item_IAP IAPItem;

    private RectTransformInfo contentInfo;
    private RectTransformInfo titleInfo;

    public override void UpdateAnimation()
    {
        UpdateBackgroundDim();

        // The layout records are created on the first animation frame and reused on every later
        // frame.
        if (contentInfo == null) { contentInfo = new RectTransformInfo(RT_Content); }
        if (titleInfo == null) { titleInfo = new RectTransformInfo(RT_Title); }

        if (IAPItem != null && TXT_Cost != null)
        {
            TXT_Cost.text = IAPItem.Data.CostStr;
        }

        float localT = TimeSinceShown;

        // The title's vertical offset eases from 500 to 0 across the first 0.3 seconds.
        titleInfo.Offset = new Vector2(0.0f,
            Easing.BackEase(500.0f, 0.0f, 0.5f, Mathf.InverseLerp(0.0f, 0.3f, localT)));

        localT -= 0.3f;

        RT_Content.gameObject.SetActive(localT > 0);

        Vector2 contentMin = contentInfo.OffsetMin;
        // The content's lower edge eases from the stored OffsetMax.y to the stored OffsetMin.y, so
        // the panel unfolds over 0.4 seconds.
        contentMin.y = Easing.PowerOut(contentInfo.OffsetMax.y, contentMin.y, 2.0f, Mathf.InverseLerp(0.0f, 0.4f, localT));
        RT_Content.offsetMin = contentMin;

        localT -= 0.2f;

        Group_Content.alpha = Mathf.InverseLerp(0.0f, 0.2f, localT);

        // The scale stays at 1 while the dialog is showing; after Hide it falls from 1 to 0 over
        // 0.25 seconds.
        Vector3 scale = Vector3.one * (IsShowing ? 1.0f : Easing.PowerIn(1.0f, 0.0f,
            3.0f, Mathf2.Unlerp(0.0f, 0.25f, TimeSinceHidden)));

        RT_Content.localScale = scale;
        RT_Title.localScale = scale;

        // The object is disabled 0.4 seconds after hiding, once the shrink has finished.
        if (!IsShowing && TimeSinceHidden > 0.4f)
        {
            gameObject.SetActive(false);
        }
    }

    public void Buy()
    {
        PurchaseManager pmgr = Scene.Instance.Purchases;
        pmgr.PurchaseProductID(IAPItem.ProductId, this);
    }

    public void NotifyIncome(int resourceId, double amount)
    {
        // Only resource 1 plays the coin animation, with the amount rounded for the zoomer.
        if (resourceId == 1)
        {
            Game.Instance.CoinsField.CreateModifier(amount, 1.0f, 0.3f);

            Game.Instance.GameUI.CoinUIZoomer.AddInstance(
                TXT_Cost.transform,
                Game.Instance.GameUI.TXT_Coins.transform,
                0.0f,
                1.0f,
                Mathf.RoundToInt((float)amount));
        }

        // Any income closes the dialog if it is still showing.
        if (IsShowing)
        {
            Hide();
        }
    }

    public void NotifyProductionBonus(string id, float amount)
    {
    }
}
