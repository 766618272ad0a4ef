using System;
using UnityEngine;

/// <summary>
/// The missions panel of the stats tab. Each mission is a store action row paired with a task; a
/// mission is claimable while its task has completions not yet claimed, and its row claims them
/// for coins. The tab badge shows while more missions are claimable than the player has seen.
/// </summary>
public class UIMissions : MonoBehaviour
{
    public UIStoreAction[] Missions;

    /// <summary>
    /// The claimable count when the stats tab was last closed.
    /// </summary>
    public int DismissedClaimables { get; private set; }

    /// <summary>
    /// A store action row hides itself unless shown; each mission shows until it is claimed once.
    /// </summary>
    public void OnEnable()
    {
        for (int i = 0; i < Missions.Length; i++)
        {
            Missions[i].ShowToLevel(1);
        }
    }

    public int GetClaimableCount()
    {
        int count = 0;
        for (int i = 0; i < Missions.Length; i++)
        {
            UIStoreAction mission = Missions[i];
            if (mission != null && mission.Task != null && mission.Coins > 0 && mission.Task.UnclaimedCount > 0)
            {
                count++;
            }
        }
        return count;
    }

    public void DismissClaimable()
    {
        DismissedClaimables = GetClaimableCount();
    }

    /// <summary>
    /// The task counters are saved by TaskManager; only the dismissed count is kept here. With no
    /// missions, 0 is written and a read value is dropped, so the stream layout stays the same.
    /// </summary>
    public static void Serialize(Serializer serializer, UIMissions missions)
    {
        int dismissed = serializer.SerializeInline(missions != null ? missions.DismissedClaimables : 0);
        if (missions != null)
        {
            missions.DismissedClaimables = dismissed;
        }
    }
}
