/*
 * Runs the main menu page: it slides a panel up and fades it in after activation, fades it out
 * after deactivation and disables itself once hidden. Its buttons lead to GPGames login, cloud
 * saves, achievements, leaderboards, settings, sharing, outside links and game reset. Activate and
 * Deactivate set the state that Update reads every frame through TimeSinceActivation,
 * TimeSinceDeactivation and IsActive. Login-dependent buttons act at once when logged in;
 * otherwise they log in through TryLogin and retry on success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIMenu : UIPage
{
	public Game Game;
	public TaskItem MoreGamesTask;
	public TaskItem ReviewTask;
	public Button BTN_MoreGames;
	public Button BTN_Review;
	public RectTransform GP_Panel;
	public Button GP_Login;
	public Text GP_LoginTxt;
	public Text GP_Username;
	public RectTransform GP_LoadSpinner;
	public Image GP_CloudBtn;
	public DLG_ConfirmTxt DLG_ResetGame;

	/* ### Animation ### */
	public RectTransform SkyTransform;
	public RectTransform PanelTransform;
	private RectTransformInfo panelTransformInfo;

	public UISettings SettingsUI;
	public UIGame GameUI;

	/* ### Advertisement ### */
	public Toggle AdsToggle;

	/* ### Cues ### */
	public RectTransform RT_MoreGamesCue;

	/// <summary>
	/// Subscribes UpdateGPState to login completion, then refreshes once so the label is right
	/// before any login finishes.
	/// </summary>
	public void Awake()
	{
		base.Awake();

		GP_Panel.gameObject.SetActive(true);
		GPGames.Instance.WhenLogIn((result) =>
		{
			UpdateGPState();
		});

		UpdateGPState();
	}

	/// <summary>
	/// The label shows Loading while a login is in flight, and Log out or Login otherwise. The
	/// username is shown and filled only when logged in.
	/// </summary>
	private void UpdateGPState()
	{
		bool IsLoggedIn = GPGames.Instance.IsLoggedIn;
		GP_LoginTxt.text = GPGames.Instance.IsLoggingIn ?
			"Loading" :
			IsLoggedIn ? "Log out" : "Login";
		GP_Username.gameObject.SetActive(IsLoggedIn);

		if (IsLoggedIn)
		{
			GP_Username.text = GPGames.Instance.Username;
		}
	}

	public override void Activate()
	{
		base.Activate();
		// Runs one animation pass at once, so the panel starts from its hidden pose instead of
		// keeping the last frame's.
		Update();

		Scene.Instance.TimeQuality.Require(0f, 0.8f);
		UpdateGPState();

		// The cue appears only when the more-games task was never completed and active play time
		// exceeds 240 minutes. SetActive is called only when the state changes.
		bool needMore = MoreGamesTask.CompleteCount == 0 && Game.Stats.ActiveGameTime > TimeSpan.FromMinutes(240);
		if (RT_MoreGamesCue.gameObject.activeSelf != needMore)
		{
			RT_MoreGamesCue.gameObject.SetActive(needMore);
		}
	}

	public override void Deactivate()
	{
		GameUI.SetBarActivation(0.05f);
		// Deactivate_NoDisable keeps the object active, and Update disables it once the fade-out
		// reaches zero.
		Scene.Instance.CameraManager.NotifyOpaqueUI(this, false);
		Scene.Instance.TimeQuality.Require(0f, 0.4f);

		Deactivate_NoDisable();
	}

	public override bool SendBack()
	{
		if (SettingsUI != null && SettingsUI.isActiveAndEnabled)
		{
			SettingsUI.gameObject.SetActive(false);
			return true;
		}

		// A back press within 0.3 s of activation minimises the app. If minimising fails, the base
		// handling runs.
		if (TimeSinceActivation < 0.3f && TryMinimise()) { return true; }

		return base.SendBack();
	}

	public RectTransform[] AnimatedItems;

	private bool animFinished;
	public void Update()
	{
		// Show goes from 0 to 1 over 0.8 s and hide goes from 1 to 0 over 0.2 s. When inactive the
		// two multiply, so a menu closed halfway through its entrance fades from that partial
		// position.
		float ShowEase = Easing.PowerOut(0f, 1f, 8f, Mathf2.Unlerp(0f, 0.8f, TimeSinceActivation));
		float HideEase = Easing.PowerIn(1f, 0f, 2f, Mathf2.Unlerp(0f, 0.2f, TimeSinceDeactivation));
		float easePos = IsActive ? ShowEase : ShowEase * HideEase;
		// Runs for 1.5 s after either change, plus one more frame. animFinished turns true only on
		// a pass where needsAnim is false, and that pass lays out the final pose.
		bool needsAnim = TimeSinceActivation < 1.5f || TimeSinceDeactivation < 1.5f;
		if (!animFinished || needsAnim)
		{

			if(panelTransformInfo == null)
			{
				panelTransformInfo = new RectTransformInfo(PanelTransform);
			}
			panelTransformInfo.Offset = new Vector2(0, Mathf.Lerp(-1000, 0, easePos));

			if(SkyTransform == null)
			{
				// The sky is fetched lazily and moved under this menu as its first child, so it
				// draws behind the other children.
				var anim = SR_MenuAnimation.RequireStage();
				if (anim != null) { SkyTransform = anim.RT_SkyScene; }

				if (SkyTransform != null)
				{
					SkyTransform.SetParent(transform, false);
					SkyTransform.SetSiblingIndex(0);
				}
			}

			if(SkyTransform != null)
			{
				Vector2 skyOffsetMin = SkyTransform.offsetMin;
				// Pins the sky's bottom edge to the panel's top edge so the sky follows the
				// sliding panel.
				skyOffsetMin.y = PanelTransform.offsetMax.y;
				SkyTransform.offsetMin = skyOffsetMin;
			}

			for (int i = 0; i < AnimatedItems.Length; i++)
			{
				RectTransform rt = AnimatedItems[i];
				// Items pop in one after another: item i starts 0.15 + 0.05·i s after activation,
				// so item 2 begins at 0.25 s. Each item bubbles over 1.5 s.
				rt.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 0.3f, 5f, Mathf2.Unlerp(0, 1.5f, TimeSinceActivation - i * 0.05f - 0.15f));
			}
			animFinished = !needsAnim;
		}

		CanvasGroup grp = GetComponent<CanvasGroup>();
		float easeA = Easing.PowerOut(0f, 1f, 2f, easePos);
		grp.alpha = easeA;
		grp.blocksRaycasts = IsActive;

		// Once nearly opaque, the menu tells the camera manager that it covers the screen;
		// Deactivate clears this.
		if (IsActive && grp.alpha >= 0.96f)
		{
			Scene.Instance.CameraManager.NotifyOpaqueUI(this, true);
		}

		if (!IsActive && easePos <= 0f)
		{
			gameObject.SetActive(false);
		}


		// #### Load spinner ####
		if (GP_LoadSpinner != null)
		{
			bool loading = Game.Persistence.IsLoadingOrLoggingIn;
			GP_LoadSpinner.gameObject.SetActive(loading);

			if (loading)
			{
				// Within each second the angle eases from 0 to -180 degrees about z, for example
				// -90 at the half second, then restarts.
				GP_LoadSpinner.localRotation = Quaternion.AngleAxis((0.5f - 0.5f * Mathf.Cos((Time.time % 1f) * Mathf.PI)) * -180, Vector3.forward);
			}
		}

		if (RT_MoreGamesCue.gameObject.activeSelf)
		{
			RT_MoreGamesCue.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 0.3f, 5f, Mathf.InverseLerp(1f, 2.5f, TimeSinceActivation));
		}

		// #### Cloud status ####
		if (GP_CloudBtn != null)
		{
			GP_CloudBtn.color = Game.Persistence.CloudSave.AllowSave ? new Color32(122, 155, 0, 255) : new Color32(155, 38, 0, 255);
		}
	}

	private void TryLogin(Action<bool> callback)
	{
		// Refreshes the login UI before passing the result to the optional callback.
		GPGames.Instance.Login(false, (result) =>
		{
			UpdateGPState();
			if (callback != null)
			{
				callback(result);
			}
		});
	}

	public void ToggleGPGames()
	{
		// We don't wait to see if the login happened.
		if (GPGames.Instance.IsLoggedIn)
		{
			GPGames.Instance.Logout();
		}
		else
		{
			GPGames.Instance.Login(false, null);
		}

		UpdateGPState();
	}

	public void OpenCloudSaves()
	{
		if (GPGames.Instance.IsLoggedIn)
		{
			Game.Persistence.EnableCloudSave();
		}
		else
		{
			// When not logged in, this logs in and calls itself again on success. A failed login
			// ends without opening anything. Achievements and leaderboards work the same way.
			TryLogin((result) =>
			{
				if (result) { OpenCloudSaves(); }
			});
		}
	}

	public void OpenAchievements()
	{
		if (GPGames.Instance.IsLoggedIn)
		{
			GPGames.Instance.ShowAchievementsUI();
		}
		else
		{
			TryLogin((result) =>
			{
				if (result) { OpenAchievements(); }
			});
		}
	}

	public void OpenLeaderboards()
	{
		if (GPGames.Instance.IsLoggedIn)
		{
			GPGames.Instance.ShowLeaderboardsUI(null);
		}
		else
		{
			TryLogin((result) =>
			{
				if (result) { OpenLeaderboards(); }
			});
		}
	}

	public void OpenSettings()
	{
		if (SettingsUI != null)
		{
			SettingsUI.gameObject.SetActive(true);
		}
	}

	public void OpenMore(string source)
	{
		MoreGamesTask.Begin(null);
		Analytics.CustomEvent("url", new Dictionary<string, object> { { "type", "more" }, { "source", source } });
	}

	public void OpenReview()
	{
		// The completion count rises whatever result the task reports.
		ReviewTask.Begin((result) =>
		{
			ReviewTask.CompleteCount++;
		});
	}

	public void OpenFacebook()
	{
		// Button versions call the static overloads with the source set to menu.
		OpenFacebook("menu");
	}

	public void OpenTwitter()
	{
		OpenTwitter("menu");
	}

	public void OpenAlveLin()
	{
		OpenAlveLin("menu");
	}

	public void OpenShare()
	{
		AndroidShare.ShareText("Turret Fusion!", "Get Turret Fusion on Google Play https://goo.gl/c834pZ", null);
		Analytics.CustomEvent("url", new Dictionary<string, object> { { "type", "share" }, { "source", "share" } });
	}

	public void FactoryReset()
	{
		Game.FactoryResetGame();
	}

	public void BeginReset()
	{
		DLG_ResetGame.Initialise("Reset game?", "This will clear all of your progress. You will lose all of your coins and biomass.", "Confirm");
		DLG_ResetGame.Show((result) =>
		{
			if (result)
			{
				FullFactoryReset();
			}
		});
	}

	/// <summary>
	/// This function removes all saved data immediately, then reloads the game from scratch
	/// </summary>
	public void FullFactoryReset()
	{
		Game.Persistence.Clear();
		// Clearing runs first so that the reloaded scene finds no saved data; index 0 is the first
		// scene in the build list.
		SceneManager.LoadScene(0);
	}

	public void Quit()
	{
		Application.Quit();
	}

	/// <summary>
	/// Minimises the game. If minimising fails, it quits instead.
	/// </summary>
	public void MinimiseOrQuit()
	{
		if (!TryMinimise())
		{
			Quit();
		}
	}

	/// <summary>
	/// Minimises the game, returns false if minimising fails (i.e. because the platform doesn't support it).
	/// </summary>
	public bool TryMinimise()
	{
		try
		{
			// Moves the current activity's task to the background through Android Java interop.
			// Any exception these calls throw is swallowed and gives false.
			var unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			var activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
			activity.Call<bool>("moveTaskToBack", true);
			return true;
		}
		catch { }

		return false;
	}

	public static void OpenFacebook(string source)
	{
		// Each static link method opens its address and logs a url event with its own type tag and
		// the given source.
		Application.OpenURL("https://www.facebook.com/examplestudio");
		Analytics.CustomEvent("url", new Dictionary<string, object> { { "type", "facebook" }, { "source", source } });
	}

	public static void OpenTwitter(string source)
	{
		Application.OpenURL("https://twitter.com/examplestudio");
		Analytics.CustomEvent("url", new Dictionary<string, object> { { "type", "twitter" }, { "source", source } });
	}

	public static void OpenAlveLin(string source)
	{
		Application.OpenURL("https://studio.example/");
		Analytics.CustomEvent("url", new Dictionary<string, object> { { "type", "sjs" }, { "source", source } });
	}
}
