/*
 * Debug scene root, loaded on demand, with buttons that spawn in stage 3 and raise biomass and
 * coins, and a toggle that mirrors the advert test mode each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDVLMode : SceneRoot<UIDVLMode>
{
    public new const string SceneName = "DVLMode";
    private static bool attemptedLoad;

    public Toggle TGL_Ads;

    #region DebugMethods

    public void DBG_LevelUp()
    {
        Game.Instance.Stages[3].Spawn(null, null, false);
    }

    public void DBG_Bio()
    {
        IncreaseResource(Game.Instance.BioMassField, 1000);
    }

    public void DBG_Coin()
    {
        IncreaseResource(Game.Instance.CoinsField, 1);
    }

    private void IncreaseResource(AnimatedField field, float increase = 1)
    {
        double value = field.Value;
        // The field gains twice its value plus increase, so 10 coins become 31.
        value = (value * 2) + increase;
        field.Value += value;
    }
    #endregion

    #region OtherCrap

    public void Update()
    {
        TGL_Ads.isOn = AdvertManager.GetTestMode(); // DVL Mode
    }

    public static bool Require()
    {
        return Require(SceneName, ref attemptedLoad);
    }

    public static UIDVLMode RequireInstance()
    {
        // Returns null when the scene cannot be required, which callers must handle.
        if (!Require())
            return null;
        return GetInstance();
    }

    public static UIDVLMode GetInstance()
    {
        return GetInstance(SceneName);
    }
    #endregion
}
