using UnityEngine;

/// <summary>
/// Shown under a tower while it is dragged. It highlights the slots the tower may go to: free
/// ones and those holding a tower of its type. FadeOut shrinks it away.
/// </summary>
public class TowerDragVisuals : MonoBehaviour
{
	private const float FadeTime = 0.2f;

	private float fadeStart = -1;

	public void Update()
	{
		if (fadeStart < 0)
		{
			Highlight(true);
			return;
		}

		float t = Mathf2.Unlerp(fadeStart, fadeStart + FadeTime, Time.time);
		transform.localScale = Vector3.one * (1 - t);
		if (t >= 1)
			Destroy(gameObject);
	}

	public void FadeOut()
	{
		Highlight(false);
		fadeStart = Time.time;
	}

	public void OnDisable()
	{
		Highlight(false);
	}

	private void Highlight(bool value)
	{
		var tower = GetComponentInParent<Tower>();
		if (tower == null || tower.Stage == null)
			return;

		var slots = tower.Stage.TowerSlots;
		for (int i = 0; i < slots.Length; ++i)
		{
			var other = slots[i].Tower;
			bool target = slots[i].Available || (other != null && other != tower && !(other is TowerBox) && other.Type == tower.Type);
			slots[i].SetHighlighted(value && target);
		}
	}
}
