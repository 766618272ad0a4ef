using System;
using UnityEngine;
using PlayGames;

/// <summary>
/// Play Games sign-in, leaderboards and achievements. The first instance to wake (one placed in a
/// scene, or else one made on first use and kept across scene loads) is the one in use, and it
/// tries a silent sign-in then.
/// </summary>
public class GPGames : MonoBehaviour {
    private static GPGames instance;
    public static GPGames Instance {
        get {
            if (instance == null) {
                var go = new GameObject("GPGames");
                DontDestroyOnLoad(go);
                var created = go.AddComponent<GPGames>();
                // Awake is deferred while a scene loads, so the new instance may not be in use yet.
                if (instance == null)
                    Register(created);
            }
            return instance;
        }
    }
    /// <summary>
    /// Reads the state without making the instance, so it is false before the first use.
    /// </summary>
    public static bool _IsLoggedIn {
        get {
            return instance != null && instance.IsLoggedIn;
        }
    }

    public readonly PlayGamesClient Client = new PlayGamesClient();
    private Action<bool> onLogIn;
    private Action<bool> onLoginDone;
    private bool hasResult;
    private bool interactiveWaiting;
    private float loggingInTime = -1000;

    public bool IsLoggedIn {
        get {
            return this.Client.IsSignedIn;
        }
    }
    public bool IsLoggingIn {
        get;
        private set;
    }
    /// <summary>
    /// Seconds since the last sign-in started or ended.
    /// </summary>
    public float TimeSinceLoggingIn {
        get {
            return Time.time - this.loggingInTime;
        }
    }
    public string Username {
        get {
            return this.Client.PlayerName;
        }
    }

    public void Awake() {
        if (instance == null)
            Register(this);
    }

    private static void Register(GPGames gpgames) {
        instance = gpgames;
        gpgames.Login(true, null);
    }

    /// <summary>
    /// The callback gets every sign-in result and every sign-out (false). When a result is already
    /// known and no sign-in is running, it is also called at once with the current state.
    /// </summary>
    public void WhenLogIn(Action<bool> callback) {
        this.onLogIn += callback;
        if (this.hasResult && !this.IsLoggingIn)
            callback(this.IsLoggedIn);
    }

    /// <summary>
    /// Already signed in answers true at once. A call during a running sign-in waits for its result;
    /// if that was a silent one that failed, an interactive call then signs in.
    /// </summary>
    public void Login(bool silent, Action<bool> callback) {
        if (this.IsLoggedIn) {
            if (callback != null)
                callback(true);
            return;
        }
        this.onLoginDone += callback;
        this.interactiveWaiting |= !silent;
        if (!this.IsLoggingIn)
            this.SignIn(silent);
    }

    private void SignIn(bool silent) {
        this.IsLoggingIn = true;
        this.loggingInTime = Time.time;
        if (!silent)
            this.interactiveWaiting = false;
        this.Client.SignIn(silent, (result) => {
            if (!result && this.interactiveWaiting) {
                this.SignIn(false);
                return;
            }
            this.IsLoggingIn = false;
            this.loggingInTime = Time.time;
            this.hasResult = true;
            var done = this.onLoginDone;
            this.onLoginDone = null;
            if (done != null)
                done(result);
            if (this.onLogIn != null)
                this.onLogIn(result);
        });
    }

    public void Logout() {
        this.Client.SignOut();
        this.hasResult = true;
        if (this.onLogIn != null)
            this.onLogIn(false);
    }

    public void SetLeaderboard(string id, long score) {
        this.Client.SubmitScore(id, score);
    }

    public void ShowAchievementsUI() {
        this.Client.ShowAchievements();
    }

    /// <summary>
    /// A null id shows every leaderboard.
    /// </summary>
    public void ShowLeaderboardsUI(string id) {
        this.Client.ShowLeaderboards(id);
    }
}
