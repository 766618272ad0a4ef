using UnityEngine;

/// <summary>
/// A gift waiting on a stage. Tapping it opens it: the game picks a golden turret and shows the
/// gift reveal, and the gift leaves the stage.
/// </summary>
public class GoldenTurretGift : StageEntity
{
    /// <summary>
    /// Called on the prefab: places a copy at the stage's GiftPivot, or in its world when it has
    /// none, and registers it with the stage.
    /// </summary>
    public GoldenTurretGift Create(Stage s)
    {
        var gift = Instantiate(this, s.GiftPivot != null ? s.GiftPivot : s.World);
        s.AddItem(gift);
        return gift;
    }

    public override void NotifyTapped(Ray mray)
    {
        Stage.NotifyGiftOpened(this);
        Destroy(gameObject);
    }
}
