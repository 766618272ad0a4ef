using UnityEngine;

/// <summary>
/// The drop pod. Opening it puts a first-tier tower in its slot.
/// </summary>
public class TowerBox : Tower {

    public bool IsOpen { get; private set; }

    /// <summary>
    /// A pod still falling has no slot yet and stays shut.
    /// </summary>
    public void Open() {
        if (IsOpen || Stage == null) {
            return;
        }
        TowerSlot slot = Stage.GetSlotForTower(this);
        if (slot == null) {
            return;
        }

        IsOpen = true;
        Stage stage = Stage;
        slot.Unbind(this);
        stage.Spawn(null, slot);
        stage.NotifyPodOpened(this);

        this.Destroy();
        Destroy(gameObject);
        stage.NotifySlotChanged(slot);
    }
}
