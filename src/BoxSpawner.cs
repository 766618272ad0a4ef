using System;
using UnityEngine;

/// <summary>
/// Drops a pod into a free slot of its stage each time the Drop timer expires, while drops are
/// allowed. With no free slot the timer runs on past its interval until one frees.
/// </summary>
public class BoxSpawner : MonoBehaviour
{
    public Stage Stage;
    public bool AllowDrop;
    public Repeater Drop = new Repeater(10);
    public TowerType TowerBoxPrefab;
    public BoxDropIn DropInPrefab;

    /// <summary>
    /// The slot index the next pod lands in if that slot is free, or -1 for a random free slot.
    /// </summary>
    [HideInInspector]
    public int NextDropSlotId = -1;

    /// <summary>
    /// Also used to replay time away, in steps that end at each drop.
    /// </summary>
    public void Step(TimeSpan dt)
    {
        if (!AllowDrop)
            return;

        Drop.Update(dt);
        if (!Drop.Expired)
            return;

        TowerSlot slot = null;
        if (NextDropSlotId >= 0 && NextDropSlotId < Stage.TowerSlots.Length && Stage.TowerSlots[NextDropSlotId].Available)
            slot = Stage.TowerSlots[NextDropSlotId];
        if (slot == null)
            slot = Stage.GetAvailableSlotRandom();
        if (slot == null)
            return;

        NextDropSlotId = -1;
        Drop.Trigger(0.5f);
        DropTower(UnityEngine.Random.Range(0f, 360f), slot);
    }

    /// <summary>
    /// Never while drops are not allowed, so replaying time away does not wait for a drop.
    /// </summary>
    public float GetTimeTillDrop()
    {
        return AllowDrop ? Mathf.Max(0f, Drop.TimeTill) : float.PositiveInfinity;
    }

    public bool IsStopped()
    {
        return Drop.Expired;
    }

    /// <summary>
    /// Puts a pod turned by angle degrees into slot. On a shown stage it falls in with BoxDropIn,
    /// which holds the slot until it lands. A slot keeps a pod's turn (TowerSlot.Update).
    /// </summary>
    public void DropTower(float angle, TowerSlot slot)
    {
        Tower box = Stage.Spawn(TowerBoxPrefab, slot);
        box.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
        // As an opened pod does, so the save and idle income see the pod.
        Stage.NotifySlotChanged(slot);

        if (DropInPrefab != null && Stage.isActiveAndEnabled)
        {
            BoxDropIn dropIn = Instantiate(DropInPrefab, Stage.World);
            dropIn.Initialise(slot);
        }
    }
}
