/*
 * Rewarded-ad providers behind a common base, scheduled by AdvertManager. The base class reports
 * not ready and fails Show at once; the AdMob provider runs a small state machine driven by SDK
 * events. Results and state changes are queued on AdvertManager's static action list and run later
 * in its Update, up to ten per frame. NotifyLoadPoint walks each provider through a four-phase
 * initialise, request and wait cycle. A muter list keeps audio silent while an ad is watched.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using System.Collections.Generic;

	#region RewardProviders
	[Serializable]
	public abstract class RewardProvider
	{
		public virtual bool IsInitialised { get { return false; } }
		public virtual bool IsReady { get { return false; } }

		public virtual void Initialise() { }
		public virtual void Request() { }
		public virtual bool Show(Action<bool> onResult) { onResult(false); return false; }
		public virtual void SwitchToTest() { }
	}
	[Serializable]
	public abstract class RewardProvider_OnResult : RewardProvider
	{
		/// <summary>
		/// Holds the caller's callback from Show until the ad closes.
		/// </summary>
		protected Action<bool> onResult;

		protected void NotifySuccess(bool result)
		{
			Debug.Log("Noted advert success: "+result);
			if (onResult != null)
			{
				// The field is cleared before dispatch, so each Show delivers at most one result.
				var resultCache = onResult;
				onResult = null;
				AdvertManager.NotifyAdComplete(resultCache, result);
			}
		}
	}
	[Serializable]
	public class RewardProv_UnityAds : RewardProvider
	{
	}
	[Serializable]
	public class RewardProv_Admob : RewardProvider_OnResult
	{
		private GoogleMobileAds.Api.RewardBasedVideoAd rewardBasedVideo;
		private States state = States.Waiting;

		public string AppId = "ADMOB_APP_ID_PLACEHOLDER";
		public string AdUnitId = "ADMOB_REWARDED_AD_UNIT_ID_PLACEHOLDER";

		public override bool IsInitialised { get { return rewardBasedVideo != null; } }
		public override bool IsReady { get { return state == States.Ready; } }

		public override void Initialise()
		{
			// Later calls do nothing, so event handlers are attached only once.
			if (rewardBasedVideo != null)
				return;

			GoogleMobileAds.Api.MobileAds.Initialize(AppId);
			rewardBasedVideo = GoogleMobileAds.Api.RewardBasedVideoAd.Instance;

			rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
			rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
			rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailed;
			rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
		}

		public override void Request()
		{
			if (rewardBasedVideo == null)
				return;
			// A request starts only from Waiting; while Requesting, Ready or Watching, it is
			// ignored.
			if (state != States.Waiting)
				return;

			// An ad that is already loaded moves the provider straight to Ready without a new
			// load.
			if (rewardBasedVideo.IsLoaded())
			{
				SetState(States.Ready);
				return;
			}

			SetState(States.Requesting);
			rewardBasedVideo.LoadAd(new GoogleMobileAds.Api.AdRequest.Builder().Build(), AdUnitId);
		}

		public override void SwitchToTest()
		{
			AdUnitId = "ca-app-pub-3940256099942544/5224354917";
			// If the provider is not yet initialised, the new unit id is used by its next Request.
			if (IsInitialised)
			{
				rewardBasedVideo.LoadAd(new GoogleMobileAds.Api.AdRequest.Builder().Build(), AdUnitId);
			}
		}

		public override bool Show(Action<bool> onResult)
		{
			if (rewardBasedVideo == null)
				return false;

			if(!IsReady)
			{
				NotifySuccess(false);
				return false;
			}

			this.onResult = onResult;

			rewardBasedVideo.Show();
			// Entering Watching makes SetState register a muter, which silences audio.
			SetState(States.Watching);

			return true;
		}

		private void HandleRewardBasedVideoRewarded(object sender, GoogleMobileAds.Api.Reward e)
		{
			// Closing reports success only if this reward event arrived before the close event.
			SetState(States.Rewarded);
		}

		private void HandleRewardBasedVideoClosed(object sender, EventArgs e)
		{
			NotifySuccess(state == States.Rewarded);
			// Returning to Waiting lets the next Request load a fresh ad.
			SetState(States.Waiting);
		}

		private void HandleRewardBasedVideoFailed(object sender, GoogleMobileAds.Api.AdFailedToLoadEventArgs e)
		{
			// A failed load goes back to Waiting, so a later Request retries.
			SetState(States.Waiting);
		}

		private void HandleRewardBasedVideoLoaded(object sender, EventArgs e)
		{
			SetState(States.Ready);
		}

		private void SetState(States state)
		{
			if (this.state == state)
				return;
			this.state = state;
			// The lambda captures the parameter, not the field, so it applies the state at this
			// transition. Watching then Rewarded adds two entries, and the change to Waiting
			// removes both.
			AdvertManager.QueueUpdateAction(() => { AdvertManager.RegisterMuter(this, state == States.Watching || state == States.Rewarded); });
		}

		private enum States
		{
			Waiting, Requesting, Ready, Watching, Rewarded
		}
	}
	[Serializable]
	public class RewardProv_Heyzap : RewardProvider_OnResult
	{
	}
	[Serializable]
	public class RewardProv_External : RewardProvider_OnResult
	{
		/// <summary>
		/// These flags are set only by outside code through NotifyInitialised and
		/// NotifyAdvertReady.
		/// </summary>
		private bool isInitialised;
		private bool hasAdReady;

		public System.Action OnInitialise;
		public System.Action OnRequestAd;
		public System.Action<Action<bool>> OnShowAd;
		public System.Action OnSwitchToTest;

		public override bool IsReady { get { return hasAdReady; } }
		public override bool IsInitialised { get { return isInitialised; } }

		public override void Initialise()
		{
			if (OnInitialise != null)
				OnInitialise();
		}

		public override void Request()
		{
			if (OnRequestAd != null)
				OnRequestAd();
		}

		public override bool Show(Action<bool> onResult)
		{
			// True means a handler took the call, not that a reward was earned; the outcome
			// arrives through onResult.
			if (OnShowAd != null)
			{
				OnShowAd(onResult);
				return true;
			}
			else if (onResult != null)
				onResult(false);
			return false;
		}

		public override void SwitchToTest()
		{
			if (OnSwitchToTest != null)
				OnSwitchToTest();
		}

		public void NotifyInitialised(bool initialised)
		{
			isInitialised = initialised;
		}

		public void NotifyAdvertReady(bool ready)
		{
			hasAdReady = ready;
		}
	}
	#endregion

	public class AdvertManager : MonoBehaviour
	{
		private struct Muter
		{
			public object Object;
			public float Time;
		}

		public const string PP_TestMode = "AdsTestMode";

		/// <summary>
		/// When set, SetBannerEnabled forwards to this delegate instead of setting BannerEnabled.
		/// </summary>
		public static Action<bool> SetBannerVisibility;

		private static float bannerHeight = 0f;

		#region Providers
		public static RewardProv_Admob Admob = new RewardProv_Admob();
		private static RewardProvider[] providers;
		#endregion

		public bool EnableReward = true;
		
		/// <summary>
		/// It starts at -1, so the first NotifyLoadPoint only advances to phase 0.
		/// </summary>
		private int loadId = -1;
		private float lastLoadTime = -1f;
		private static bool isPreinitialised = false;

		private float delayTimer = 0f;

		/// <summary>
		/// Static queues shared by every manager; updateActions runs in insertion order from
		/// Update.
		/// </summary>
		private static List<Action> updateActions =  new List<Action>();
		private static List<Muter> muters = new List<Muter>();

		static AdvertManager()
		{
			providers = new RewardProvider[] { Admob };
		}

		private static void PreInitialise()
		{
			if (isPreinitialised)
				return;
			// The flag is set first, so test mode is applied once per static lifetime, and a later
			// ToggleTestMode takes effect only on a later run.
			isPreinitialised = true;

			if(PlayerPrefs.GetInt(PP_TestMode, 0) == 1)
			{
				for (int i = 0; i < providers.Length; i++)
					providers[i].SwitchToTest();
				UnityEngine.Debug.Log("Running reward ads in test mode");
			}
		}
		public void Awake()
		{
			PreInitialise();
		}

		public static bool PreloadStep(int id)
		{
			PreInitialise();
			// Returns false once id passes the provider count, so callers can step id upward until
			// false.
			if(id < providers.Length)
			{
				if (!providers[id].IsInitialised)
					providers[id].Initialise();
				return true;
			}
			return false;
		}

		public bool NotifyLoadPoint(bool passive = false)
		{
			if (providers.Length == 0)
				return false;

			bool stepDone = true;

            if (loadId >= 0)
            {
				// Example: loadId 5 with one provider gives provider 0, phase 1, which requests an
				// ad. The phases are 0 initialise, 1 request if none is ready, 2 wait, and 3
				// no-op.
				int providerId = (loadId/4) % providers.Length;
				var provider = providers[providerId];
				switch(loadId % 4)
				{
					case 0:
                        if (!provider.IsInitialised)
                        {
                            // Passive calls from Update hold initialisation until the LoadAdIn
                            // delay has run out.
                            if (delayTimer > 0f && passive)
                                stepDone = false;
                            else
                                provider.Initialise();
                        }
						break;
					case 1:
                        if (!RewardReady)
                            providers[providerId].Request();
						break;
					case 2:
						// lastLoadTime is set whenever a step completes, so phase 2 waits 10
						// seconds after phase 1.
						if (Time.time - lastLoadTime < 10f)
							stepDone = false;
						break;
					default:
						break;
				}
            }

			if (stepDone)
			{
				loadId++;
				lastLoadTime = Time.time;
			}
			return stepDone;
		}

		public void LoadAdIn(float delay = 0f) { delayTimer = delay; }

		public bool RewardReady
		{
            get
            {
                for(int i = 0; i < providers.Length; i++)
				{
					if (providers[i].IsReady)
						return true;
				}
				return false;
            }
		}
		public bool BannerEnabled
		{
			get;
			private set;
		}
		public bool BannerVisible { get { return bannerHeight > 0f; } }
		public float BannerHeight { get { return bannerHeight; } }

		public void Update()
		{
			// At most ten queued actions run per frame; the rest wait for the next frame.
			for(int i = 0; i < 10; i++)
			{
				if (updateActions.Count == 0)
					break;
				var action = updateActions[0];
				updateActions.RemoveAt(0);
				action();
			}

			if (delayTimer > 0f)
				delayTimer -= Time.deltaTime;

			// A frame spent initialising, or creating or destroying the banner, skips the load
			// step and muter update.
			if (!Admob.IsInitialised && BannerEnabled)
			{
				Admob.Initialise();
				return;
			}
			else if (Admob.IsInitialised && UpdateBannerAdsState())
				return;

			NotifyLoadPoint(true);
			UpdateMuters();
		}

		public bool IsPlacementReady(string placement)
		{
			return false;
		}

		public bool TryShowPlacement(Action<bool> onResult, string placement)
		{
			return false;
		}

		public bool ShowRewardedAd(Action<bool> onResult)
		{
			if (!EnableReward)
			{
				// With rewards disabled, the callback receives success at once.
				onResult(true);
				return true;
			}

			// The first ready provider in array order shows the ad.
			for (int i = 0; i < providers.Length; i++)
			{
				if (!providers[i].IsReady)
					continue;
				return providers[i].Show(onResult);
			}

			if (onResult != null) onResult(false);
			return false;
		}

		public void ShowTestSuite()
		{
		}

		public void SetBannerEnabled(bool enable)
		{
			if (SetBannerVisibility != null)
			{
				SetBannerVisibility(enable);
			}
			else
				BannerEnabled = enable;
		}

		bool UpdateBannerAdsState()
		{
			var bannerId = "ADMOB_BANNER_AD_UNIT_ID_PLACEHOLDER";
			if (BannerEnabled)
			{
				// The banner view is created once and returns true on the frame it is created;
				// later frames fall through to false.
				if (bannerView == null && !string.IsNullOrEmpty(bannerId))
				{
					if (bannerView == null)
					{
						bannerView = new GoogleMobileAds.Api.BannerView(bannerId, GoogleMobileAds.Api.AdSize.Banner, GoogleMobileAds.Api.AdPosition.Top);

						bannerView.OnAdLoaded += BannerView_OnAdLoaded;
						bannerView.OnAdFailedToLoad += BannerView_OnAdFailedToLoad;
						bannerView.LoadAd(new GoogleMobileAds.Api.AdRequest.Builder().Build());
					}
					else
						bannerView.Show();
					return true;
				}
			}
			else
			{
				if (bannerView != null)
				{
					// After destroying the view, the next frame takes the else branch and resets
					// the height to 0.
					bannerView.Hide();
					bannerView.Destroy();
					bannerView = null;
					return true;
				}
				else
					bannerHeight = 0f;
			}
			return false;
		}

		GoogleMobileAds.Api.BannerView bannerView;


		private void BannerView_OnAdLoaded(object sender, EventArgs e)
		{
            NotifyBannerLoadResult(true);
			if(bannerView != null)
			{
				bannerView.Show();
			}
		}

		private void BannerView_OnAdFailedToLoad(object sender, GoogleMobileAds.Api.AdFailedToLoadEventArgs e)
		{
			UnityEngine.Debug.Log("Banners failed with: " + e.Message);
			NotifyBannerLoadResult(false);
			if (bannerView != null)
			{
				bannerView.Hide();
			}
		}

		void NotifyBannerLoadResult(bool result)
		{
			// On success, the height becomes AdSize.Banner.Height; on failure, it becomes 0.
			NotifyBannerHeight(result ? GoogleMobileAds.Api.AdSize.Banner.Height : 0);
			QueueUpdateAction(() =>
				{
					if (bannerLoadCoroutine != null)
						StopCoroutine(bannerLoadCoroutine);
					// A failure starts a retry coroutine and a success clears it; queuing makes
					// this happen inside Update.
					bannerLoadCoroutine = result ? null : StartCoroutine(LoadBannerAd());
				});
		}

		private Coroutine bannerLoadCoroutine;

		System.Collections.IEnumerator LoadBannerAd()
		{
			// Waits 15 seconds, then reloads, unless the banner was destroyed in the meantime.
			for (var entryTime = Time.time; bannerView != null && Time.time < entryTime + 15f;)
				yield return null;
			if(bannerView != null)
				bannerView.LoadAd(new GoogleMobileAds.Api.AdRequest.Builder().Build());
		}

		public static void NotifyBannerHeight(float height)
		{
			bannerHeight = height;
		}

		public static void NotifyAdComplete(Action<bool> onResult, bool rewarded)
		{
			if (onResult == null)
				return;

			// The callback is deferred to Update instead of running inside the ad event.
			updateActions.Add(() => { onResult(rewarded); });
		}

		public static void QueueUpdateAction(Action action)
		{
			if (action != null)
				updateActions.Add(action);
		}

		public static bool GetTestMode()
		{
			return PlayerPrefs.GetInt(PP_TestMode, 0) != 0;
		}

		public static void ToggleTestMode()
		{
			// Flips the stored value between 0 and 1.
			int val = 1 - PlayerPrefs.GetInt(PP_TestMode, 0);
			UnityEngine.Debug.Log("Setting ads test mode: " + val);
			PlayerPrefs.SetInt(PP_TestMode, val);
			PlayerPrefs.Save();
		}

		public static void RegisterMuter(object holder, bool value)
		{
			if(value)
				muters.Add(new Muter() { Object = holder, Time = Time.time });
			else
			{
				for (int i = 0; i < muters.Count; i++)
					if (muters[i].Object == holder)
						muters.RemoveAt(i--);
			}
			UpdateMuters();
		}

		private static void UpdateMuters()
		{
			for (int i = 0; i < muters.Count; i++)
				if (Time.time - muters[i].Time > 60f)
					muters.RemoveAt(i--);
			AudioListener.volume = muters.Count>0?0:1;
		}
	}
