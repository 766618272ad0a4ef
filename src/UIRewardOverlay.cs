/*
 * Offers a TaskItem reward. When the task's dialog succeeds it sends BuyReward to the target, and
 * the claim count rises either way.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRewardOverlay : MonoBehaviour
{
	public MonoBehaviour PurchaseTarget;
	public TaskItem Task;
	public Image Icon;
	public Transform Glow;

	/// <summary>
	/// True when the task is not ready to run.
	/// </summary>
	public bool Expired { get { return !Task.GetReadyForInvoke(); } }

	// Called when the player wishes to buy this one.
	public void Buy()
	{
		Task.BeginDlg((result) =>
		{
			Task.ClaimedCount++;
			if (result)
			{
				PurchaseTarget.SendMessage("BuyReward");
			}
		});
	}

	public void Initialise(TaskItem task, MonoBehaviour target)
	{
		Task = task;
		PurchaseTarget = target;
		Icon.sprite = task.Icon;
	}

	public void Update()
	{
		UISInApp.UpdateGlow(Glow.transform, true);
	}
}
