/*
 * Game page for the alien stage. It fetches the stage from SR_AlienHome, initialises it once,
 * registers it as a stage override while enabled and tells it when the page is active. Each frame
 * it retries the fetch until a stage exists and disables the selected unit's button. Unless both
 * bots and soldiers are present, it eases the unit buttons away and forces the selection.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIGAlien : UIGamePage
{
    #region Public variables
    public UIHPBar HPBarPrefab;

    public DLG_Alien_Build DLG_Build;
    public DLG_Alien_Upgrade DLG_Upgrade;

    public RectTransform RT_UnitButtons;
    public Button[] UnitButtons;

    [NonSerialized]
    public AlienStage Stage;
    #endregion

    #region Public Functions

    public override void Activate()
    {
        SR_AlienHome.RequireStage();

        base.Activate();

        // Make sure the stage is active
        if (Stage != null)
        {
            Stage.NotifyActive(true);
        }
    }

    public override void Deactivate()
    {
        // Mark the stage inactive
        if (Stage != null)
        {
            // Notified before base.Deactivate, the reverse of the order in Activate.
            Stage.NotifyActive(false);
        }

        base.Deactivate();
    }

    public void ShowBuildDlg(TerranPlatform platform)
    {
        if (DLG_Build != null)
        {
            DLG_Build.Initialise(platform, null);
            DLG_Build.Show();
        }
    }

    public void ShowUpgradeDlg(TerranPlatform platform)
    {
        if (DLG_Upgrade != null)
        {
            DLG_Upgrade.Initialise(platform);
            DLG_Upgrade.Show();
        }
    }

    public void OnEnable()
    {
        PushStage();
    }

    public void OnDisable()
    {
        if (Stage != null)
            Game.Instance.RegisterStageOverride(Stage, false);
    }

    public void ShowMessage(string title, string message)
    {
        Game.Instance.ShowMessage(title, message);
    }
    #endregion

    #region Private methods
    private void PushStage()
    {
        if (Stage == null)
        {
            Stage = SR_AlienHome.RequireStage();

            // The stage may not exist yet; Update calls again every frame until it does.
            if (Stage == null)
                return;

            Stage.Initialise();

            if (IsActive)
                Stage.NotifyActive(true);
        }

        // Runs on every call, not just the first, so re-enabling the page registers the stage
        // again.
        Game.Instance.RegisterStageOverride(Stage, true);
    }

    public void Update()
    {
        if (Stage == null)
        {		
		    PushStage();
        }
        
        int unitType = Stage == null ? -1 : Stage.SelectedUnitType;
        for (int i = 0; i < UnitButtons.Length; ++i)
        {
            // The selected type's button is disabled to mark it; with no stage, unitType is -1 and
            // all buttons stay enabled.
            UnitButtons[i].interactable = i != unitType;
        }

        if (Stage == null)
            return;

        // Hide the buttons unless we have both bots and soldiers
        bool bots = Stage.Entities.Any<TerranBot>();
        bool soldiers = Stage.Entities.Any<TerranSoldier>();
        bool showButtons = bots && soldiers;

        Vector2 pivot = RT_UnitButtons.pivot;
        // Eases the pivot y toward 0 when both kinds exist and toward 1 otherwise.
        pivot.y = Easing.PowerEase(pivot.y, showButtons ? 0 : 1, 2, Time.deltaTime * 3, 0);
        RT_UnitButtons.pivot = pivot;

        if (!showButtons)
        {
            // With only one kind, or none, the selection is forced: 0 when bots exist, otherwise
            // 1.
            Stage.SelectedUnitType = bots ? 0 : 1;
        }
    }

    public void SelectUnitType(int id)
    {
        if (Stage != null)
        {
            Stage.SelectedUnitType = id;
        }
    }

    public UIHPBar CreateHPBar()
    {
        return HPBarPrefab.Instantiate(HPBarPrefab.transform.parent, true, false);
    }

    #endregion
}
