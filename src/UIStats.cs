/*
 * Statistics tab with a missions sub-tab and a towers sub-tab. Activate sizes the tower row list
 * to MaxTowerId + 1, capped at the number of tower types, and fills three stat rows from the
 * game's stats. SetTab switches sub-tabs and button styling, and serialization is handed to the
 * missions tab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIStats : UITab
{
    public UISTowers TowerShop;

    public UIStatItem[] StatItems;

    public UISTowers_Item ItemPrefab;
    public RectTransform ItemListParent;

    public UIMissions TabMissions;
    public RectTransform TabTowers;

    public Button BTN_TabMissions;
    public Button BTN_TabTowers;
    public Image TabGuard;

    public List<UISTowers_Item> Items = new List<UISTowers_Item>();

    public Game Game { get { return TowerShop.Game; } }
    public TowerType[] Towers
    {
        get
        {
            // Every read calls RequireItems(-1) first, including each loop test in Activate.
            TowerShop.RequireItems(-1);
            return TowerShop.AllTowerTypes;
        }
    }

    public void Awake()
    {
        ItemPrefab.gameObject.SetActive(false);

        // The missions sub-tab is the one shown first.
        SetTab(0);

        base.Awake();
    }

    public override void Activate()
    {
        base.Activate();

        int count = TowerShop.MaxTowerId + 1;

        // Rows are added at the end with index Items.Count, so row i shows tower i. A MaxTowerId
        // of 4 gives five rows.
        while (Items.Count < count && Items.Count < Towers.Length)
        {
            UISTowers_Item item = UnityExt.Instantiate(ItemPrefab, ItemListParent, true, false);
            item.SetValue(new UISTowers.Item(TowerShop, Items.Count));
            item.gameObject.SetActive(true);
            Items.Add(item);
        }

        // Surplus rows are destroyed from the end of the list.
        while (Items.Count > count && Items.Count > 0)
        {
            Destroy(Items[Items.Count - 1].gameObject);
            Items.RemoveAt(Items.Count - 1);
        }

        GameStats stats = Game.Stats;

        // Zero restarts shows --- instead of a number.
        StatItems[0].TXT_Value.text = stats.RestartCount == 0 ? "--- " : stats.RestartCount.ToString();
        StatItems[1].TXT_Value.text = stats.TotalMerges.ToString();

        TimeSpan pb = stats.FastestRoundRestart;
        // Whole days only, so 1.6 days shows "1d 14h". Hours is the hour part only, as in "1d 2h
        // 05m".
        StatItems[2].TXT_Value.text = pb == TimeSpan.Zero ? "--- " : (pb.TotalDays > 1.0f ? (pb.Days + "d ") : string.Empty)
            + (pb.Hours > 0 ? (pb.Hours + "h ") : string.Empty) + pb.Minutes.ToString("00") + "m";
    }

    public override void Deactivate()
    {
        // Claimables are dismissed before leaving the tab; UpdateNotificationIcon compares against
        // DismissedClaimables.
        TabMissions.DismissClaimable();

        base.Deactivate();
    }

    public void SetTabTowers()
    {
        SetTab(1);
    }

    public void SetTabMissions()
    {
        SetTab(0);
    }

    private void SetTab(int id)
    {
        TabMissions.gameObject.SetActive(id == 0);
        TabTowers.gameObject.SetActive(id == 1);

        // The current tab's button is disabled with darker text, and the other button stays
        // clickable.
        SetInteractable(BTN_TabMissions, id != 0);
        SetInteractable(BTN_TabTowers, id != 1);

        // The guard image is mirrored horizontally for the towers tab.
        TabGuard.transform.localScale = new Vector3(id == 0 ? 1 : -1, 1, 1);
    }

    private void SetInteractable(Button button, bool interactable)
    {
        button.interactable = interactable;
        Text text = button.GetComponentInChildren<Text>();

        text.color = (!interactable)
            ? new Color(32.0f / 255.0f, 32.0f / 255.0f, 32.0f / 255.0f, 1.0f)
            : new Color(128.0f / 255.0f, 128.0f / 255.0f, 128.0f / 255.0f, 1.0f);
    }

    public override void UpdateNotificationIcon()
    {
        int notes = 0;

        // The badge shows only while this tab is closed and more missions are claimable than have
        // been dismissed.
        if (!IsActive && TabMissions.GetClaimableCount() > TabMissions.DismissedClaimables)
        {
            ++notes;
        }

        ICO_Notification.gameObject.SetActive(notes > 0);
    }

    public static void Serialize(Serializer serializer, UIStats stats)
    {
        UIMissions.Serialize(serializer, stats != null ? stats.TabMissions : null);
    }
}
