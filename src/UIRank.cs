/*
 * Shows the player's rank badge. While no reveal or dialog is up it checks for a rank change, and
 * a change plays charge particles, a sound and a pulse. Rank is the last sprite index after any
 * restart, otherwise the unlocked stage id. Sparkles play at a random point under the current
 * rank's container.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRank : MonoBehaviour
{
	public Image IMG_RankImage;
	public Image IMG_RankPulse;
	public ParticleSystem ChargeParticles;
	public ParticleSystem SparkleParticles;
	public Transform[] SparklePointContainers;
	public Sprite[] RankSprites = new Sprite[4];
	public int Rank = -1;
	public DialogManager Dialog;
	public AudioSourceRandomizer Sound_RankUp;

	/// <summary>
	/// Starting at -10 keeps the pulse and the sprite delay from running at startup.
	/// </summary>
	private float rankUpTime = -10;
	private float PulseSTime = 1f;
	private float PulseETime = 1.5f;

	public float TimeSinceRankUp { get { return Time.time - rankUpTime; } }

	public void Update()
	{
		if(Reveal_TowerUnlocked.ShowCount == 0 && !Dialog.IsActive)
		{
			AttemptRankUp();
		}

		int SRank = Rank;
		// For the first second after a rank-up the previous sprite stays, so the new one appears
		// at the pulse peak. The pulse then grows from 1x to 3x and is gone by 1.5 s.
		if (TimeSinceRankUp < PulseSTime) { SRank--; }

		var curRankSprite = RankSprites[Mathf.Clamp(SRank, 0, RankSprites.Length)];
		IMG_RankImage.sprite = curRankSprite;
		IMG_RankPulse.sprite = curRankSprite;
		IMG_RankPulse.enabled = TimeSinceRankUp < PulseETime;

		if (IMG_RankPulse.enabled)
		{
			var tS = Mathf2.Unlerp(0f, PulseSTime, TimeSinceRankUp);
			var tE = Mathf2.Unlerp(PulseSTime, PulseETime, TimeSinceRankUp);
			var trans = (RectTransform)IMG_RankPulse.transform;
			trans.localScale = Vector3.one * Easing.PowerOut(1f, 3f, 2f, tE);
			IMG_RankPulse.color = IMG_RankPulse.color.SetA(Easing.PowerIn(0f, 1f, 2f, tS) * Easing.PowerInOut(1f, 0f, 2f, tE));
		}

		var sparkleTransform = Rank >= 0 && Rank < SparklePointContainers.Length ? SparklePointContainers[Rank] : null;
		if(SparkleParticles != null && sparkleTransform != null)
		{
			var tP = Time.time - Time.deltaTime;
			var tC = Time.time;
			// Fires on frames that cross a multiple of 13.5 s. With the previous frame at 13.4 and
			// this one at 13.52, the next mark is 13.5, so a sparkle plays.
			var nextSparkle = Mathf.Ceil(tP / 13.5f) * 13.5f;
			if (tC > nextSparkle)
			{
				var sparklePointIndex = UnityEngine.Random.Range(0, sparkleTransform.childCount);
				SparkleParticles.transform.position = sparkleTransform.GetChild(sparklePointIndex).position;
				SparkleParticles.Play();
			}
		}

	}

	public void AttemptRankUp()
	{
		var game = Game.Instance;
		if (game == null)
		{
			return;
		}

		var newRank = game.Stats.RestartCount > 0 ? RankSprites.Length - 1 : game.GetUnlockedStageId();
		if (newRank != Rank)
		{
			if (Rank != -1)
			{
				rankUpTime = Time.time;
				ChargeParticles.Play();

				if (Sound_RankUp != null)
				{
					Sound_RankUp.Play();
				}
			}
			// else -- initialising, don't need to do any "animation" for rankup.
			Rank = newRank;
		}
	}
}
