/*
 * Saves and loads the game as serialized bytes, both locally and in the cloud, and decides which
 * copy wins when they differ. Local saves go to PlayerPrefs as Base64 under a main key plus
 * numbered backup keys; cloud saves go through a CloudQuery. Each install carries a random channel
 * id, and a save from another channel or with more play time is treated as a conflict that a
 * dialog resolves. A counter of running loads and saves drives the animated cloud icon in
 * LateUpdate, and Update autosaves based on play time since the last persist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Analytics;

public class Persistence : UnityEngine.MonoBehaviour {
    public const string ChannelIdKey = "ID_Chan";
    public const string GameSaveKey = "GAME_Save";
    public const int SerialVersion = 15;
    public const int SaveSerialVersion = 15;
    /// <summary>
    /// Number of numbered backup keys that NotifyLocalLoadSuccess shifts the main save into.
    /// </summary>
    public const int SaveKeeps = 4;
    /// <summary>
    /// Autosave thresholds, measured in active play time since the slot's last persist rather than
    /// wall-clock time.
    /// </summary>
    public static readonly System.TimeSpan AutosaveIntervalLocal = System.TimeSpan.FromMinutes(1);
    public static readonly System.TimeSpan AutosaveIntervalCloud = System.TimeSpan.FromMinutes(10);
    public static byte[] EmptyBytes = new byte[0];
    /// <summary>
    /// Identifies this install's save lineage; stored in PlayerPrefs and compared against the
    /// channel id inside loaded saves to detect saves from another device or fork.
    /// </summary>
    public static string ChannelId;
    /// <summary>
    /// Where a save came from: local, cloud found by the normal flow, or cloud requested explicitly
    /// by the player, which always goes through the conflict dialog when one is assigned.
    /// </summary>
    public struct LoadSource 
    {
        public static readonly LoadSource Local = new LoadSource(false, false);
        public static readonly LoadSource Cloud = new LoadSource(true, false);
        public static readonly LoadSource CloudExplicit = new LoadSource(true, true);
        public readonly bool IsCloud;
        public readonly bool IsExplicit;
        public LoadSource(bool iscloud, bool isexplicit)
        {
            this.IsCloud = iscloud;
            this.IsExplicit = isexplicit;
        }
        public static bool operator ==(LoadSource l0, LoadSource l1) 
        {
            return l0.IsCloud == l1.IsCloud && l0.IsExplicit == l1.IsExplicit;
        }
        public static bool operator !=(LoadSource l0, LoadSource l1) 
        {
            return !(l0 == l1);
        }
        public override bool Equals(object obj) 
        {
            return obj is LoadSource && (LoadSource)obj == this;
        }
        public override int GetHashCode() 
        {
            // Bool hashes are 1 or 0, so the three presets hash to 0, 3 and 4.
            return this.IsCloud.GetHashCode() * 3 + this.IsExplicit.GetHashCode();
        }
    
    }
    /// <summary>
    /// Tracks the last persisted state of one destination; Meta holds the play time and channel id
    /// that later loads are compared against.
    /// </summary>
    public class GameLoadData {
        public GameMeta Meta;
        public System.DateTime LastPersist = System.DateTime.MinValue;
        public bool LastIsSave = false;
        public bool AllowSave = false;
        /// <summary>
        /// Active game time accumulated since Meta was written, e.g. 25 minutes played minus 20 in
        /// Meta gives 5 minutes.
        /// </summary>
        public System.TimeSpan PlaytimeSincePersist {
            get {
                return Game.Instance.Stats.ActiveGameTime - Meta.PlayTime;
            }
        }
        public System.TimeSpan TimeSincePersist {
            get {
                return (System.DateTime.UtcNow - this.LastPersist);
            }
        }
    }
    /// <summary>
    /// One entry per running load or save; IsLoading is true while any entry remains.
    /// </summary>
    private System.Collections.Generic.List<LoadTypes> loading = new System.Collections.Generic.List<LoadTypes>();
    public enum LoadTypes : int {
        Save,
        Load,
    }
    /// <summary>
    /// Time of the first begin or the last end of a load, so LateUpdate can animate the icon for
    /// 0.3 s on either side.
    /// </summary>
    private float loadTime = -1;
    public bool IsLoading {
        get {
            return this.loading.Count > 0;
        }
    }
    public bool IsLoadingOrLoggingIn {
        get {
            return this.IsLoading || GPGames.Instance.IsLoggingIn;
        }
    }
    private LoadTypes lastLoad;
    public LoadTypes LastLoadType {
        get {
            return this.lastLoad;
        }
    }
    public int ActionsSinceSave {
        get;
        private set;
    }
    private int saveFrame;
    public int FramesSinceSave {
        get {
            return UnityEngine.Time.frameCount - this.saveFrame;
        }
    }
    private int FailedCloudSaves;
    [System.NonSerialized]
    public GameLoadData LocalSave = new GameLoadData() { AllowSave = true, };
    public System.TimeSpan TimeSinceLocalSave {
        get {
            return this.LocalSave.TimeSincePersist;
        }
    }
    [System.NonSerialized]
    public GameLoadData CloudSave = new GameLoadData() { };
    public System.TimeSpan TimeSinceCloudSave {
        get {
            return this.CloudSave.TimeSincePersist;
        }
    }
    public DLG_CloudConflict DLG_CloudConflict;
    public UnityEngine.UI.Image IMG_Cloud;
    /// <summary>
    /// Random int reinterpreted as uint and printed as eight hex digits, e.g. -1 becomes FFFFFFFF.
    /// </summary>
    private string GenerateChannelId() {
        return ((uint)UnityEngine.Random.Range(int.MinValue, int.MaxValue)).ToString("X8");
    }
    /// <summary>
    /// Creates and stores a channel id once per install, then reuses it on every later start.
    /// </summary>
    public void Awake() {
        if (!UnityEngine.PlayerPrefs.HasKey(ChannelIdKey)) {
            UnityEngine.PlayerPrefs.SetString(ChannelIdKey, GenerateChannelId());
            UnityEngine.PlayerPrefs.Save();
        }
        Persistence.ChannelId = UnityEngine.PlayerPrefs.GetString(ChannelIdKey);
    }
    public GameLoadData GetSaveSlot(LoadSource source) {
        return source.IsCloud ? this.CloudSave : this.LocalSave;
    }
    public void NotifySaveAction() {
        this.ActionsSinceSave++;
    }
    /// <summary>
    /// The returned id is just the LoadTypes value, so ending removes the first matching entry
    /// rather than a specific call's entry. The last load type and start time are recorded only
    /// when nothing else is running.
    /// </summary>
    public int NotifyLoadBegin(LoadTypes type) {
        if (!this.IsLoading) {
            this.lastLoad = type;
            this.loadTime = UnityEngine.Time.time;
        }
        this.loading.Add(type);
        return (int)type;
    }
    public void NotifyLoadEnd(int id) {
        this.loading.Remove((LoadTypes)id);
        if (!this.IsLoading)
            this.loadTime = UnityEngine.Time.time;
        this.lastLoad = (LoadTypes)id;
    }
    /// <summary>
    /// Slot 0 is the bare key, others append the number: 0 gives GAME_Save, 2 gives GAME_Save2.
    /// </summary>
    string GetLocalSaveKey(int s) {
        return Persistence.GameSaveKey + (s == 0 ? string.Empty : s.ToString());
    }
    private static bool IsCloud(LoadSource source) {
        return source.IsCloud;
    }
    /// <summary>
    /// Loads local data right away, then waits for login. Cloud saving is turned off on each login
    /// result, so it stays off until the cloud data has been checked by TryLoadCloud.
    /// </summary>
    public void LoadGame(Game game) {
        this.TryLoadLocal(game);
        GPGames.Instance.WhenLogIn((signedIn) => {
            this.DisallowCloud("New user login or logout");
            if (!signedIn)
                return;
            this.TryLoadCloud(game,false);
        });
    }
    public void AttemptSaveGame(bool force = true) {
        if (!force && this.ActionsSinceSave == 0) {
            // With nothing changed since the last save, a non-forced save is dropped if the last
            // local save was within 5 seconds or fewer than 10 frames ago.
            if (this.TimeSinceLocalSave <= TimeSpan.FromSeconds(5) || this.FramesSinceSave < 10) {
                Debug.Log("Ignoring save, tsince: "+ TimeSinceLocalSave + "fsince: "+ FramesSinceSave);
                return;
            }
        }
        // The cloud is included only when more than a minute has passed since the last cloud
        // persist.
        this.PerformSave(this.TimeSinceCloudSave > TimeSpan.FromMinutes(1));
    }
    public void TryLoadCloud(Game game, bool isexplicit = false) {
        int id = this.NotifyLoadBegin(LoadTypes.Load);
        this.TryLoadCloudData((data) => {
            this.AttemptReload(data, isexplicit ? LoadSource.CloudExplicit : LoadSource.Cloud);
            this.NotifyLoadEnd(id);
        });
    }
    /// <summary>
    /// Tries the main key and then the backups in order, skipping missing or corrupt ones, and
    /// loads the first usable slot.
    /// </summary>
    public void TryLoadLocal(Game game) {
        var id = this.NotifyLoadBegin(LoadTypes.Load);
        var loadSlot =  -1;
        
        const int maxSave = 4;
        for(var ii=0; ii < maxSave; ii++) {
            var data = this.TryLoadLocalData(this.GetLocalSaveKey(ii));
            if (data == null)
                continue;
            var meta = this.LoadGameMeta(data, LoadSource.Local);
            if (meta.IsCorrupt)
                continue;
            this.AttemptReload(data, LoadSource.Local, meta);
            loadSlot = ii;
            break;
        }
        this.NotifyLoadEnd(id);
        if (loadSlot >= 0) {
            this.NotifyLocalLoadSuccess(loadSlot);
        }
        
    }

    /// <summary>
    /// An empty or null buffer is not parsed; it reaches the main overload with a default meta.
    /// </summary>
    public void AttemptReload(byte[] data, LoadSource source) {
        var loadMeta = data != null && data.Length > 0 ? this.LoadGameMeta(data, source) : default(GameMeta);
        this.AttemptReload(data, source, loadMeta);
    }

    /// <summary>
    /// Decides whether loaded bytes replace the running game, are ignored, or go to the conflict
    /// dialog, and turns cloud saving on or off along the way.
    /// </summary>
    public void AttemptReload(byte[] data, LoadSource source, GameMeta loadMeta) {
        var isCloud = Persistence.IsCloud(source);

        if (data == null) {
            // No data.
            return;
        } else if (data.Length <= 0) {
            // Empty save, the user probably has not saved anything in the cloud yet.
            if (isCloud)
                this.AllowCloud("No cloud file yet", loadMeta);
            // An explicit cloud request with no cloud file yet uploads the current game right
            // away.
            if (source == Persistence.LoadSource.CloudExplicit)
                this.PerformSave(true);
            return;
        }
        var curMeta = this.GetGameMeta(Scene.Instance.Game);
        var game = Scene.Instance.Game;
        // An explicit cloud load always asks the player when a dialog is assigned, even if the
        // data looks older or corrupt.
        if (source == LoadSource.CloudExplicit && this.DLG_CloudConflict != null) {
            this.ShowCloudConflict(loadMeta, curMeta, data, game, source);
            return;
        }
        var targetSlot = isCloud ? this.CloudSave : this.LocalSave;
        var crossSlot = isCloud ? this.LocalSave : this.CloudSave;
        // With a game already running, a valid save from the same channel with no more play time
        // than the other slot is ignored; for the cloud this also confirms cloud saving can
        // resume.
        if (game.IsLoaded()) {
            // Only load in stuff from save
            if (!loadMeta.IsCorrupt && !loadMeta.Incompatible && loadMeta.PlayTime <= crossSlot.Meta.PlayTime && loadMeta.ChannelId == ChannelId)
            {
                if (isCloud)
                {
                    AllowCloud("Cloud is older", loadMeta);
                }
                return;
            } else if (isCloud) {
                if (loadMeta.IsCorrupt || loadMeta.Incompatible)
                {
                    return;
                }
            }
            
        }
        // Corrupt or incompatible cloud data blocks cloud saving so the bad cloud copy is not
        // overwritten or relied on.
        if (loadMeta.IsCorrupt) {
            Game.Instance.ShowMessage("Corrupt","A problem was detected while loading"+(source.IsCloud ? " from your cloud save" : ""));
            if (isCloud)
                this.DisallowCloud("Incompatible game version.");
        } else if (loadMeta.Incompatible) {
            if (isCloud)
                this.DisallowCloud("Incompatible game version.");
            else {
                Analytics.CustomEvent("LocalSaveError",new System.Collections.Generic.Dictionary<string,object>()
                {
                    {"game_version",SerialVersion},
                    {"save_version",loadMeta.SerialVersion}
                });
            }

        } else {
            // Cloud data conflicts when it comes from another channel, or when the running game
            // already has more than 14 seconds of active play. Without a dialog assigned, a
            // conflicting cloud save is neither loaded nor acted on.
            var shouldAskCloud = isCloud && (loadMeta.ChannelId != Persistence.ChannelId || (game.IsLoaded() && game.Stats.ActiveGameTime > System.TimeSpan.FromSeconds(14)));
            if (shouldAskCloud) {
                if (this.DLG_CloudConflict != null)  {
                    Debug.LogWarning("Found conflict - Current:"+curMeta.PlayTime.TotalSeconds.ToString("0")+" New: "+loadMeta.PlayTime.TotalSeconds.ToString("0"));
                    this.ShowCloudConflict(loadMeta, curMeta, data, game, source);
                }
            } else {
                this.LoadGame_DisplayError(data,game,source);
            }
            
        }
    }

    /// <summary>
    /// Deserializes the bytes into the game, records the slot as current and, for cloud data,
    /// resumes cloud saving. On failure a local load shows an error and blocks cloud saving, while
    /// a cloud failure is only logged.
    /// </summary>
    private void LoadGame_DisplayError(byte[] data, Game game, LoadSource source) {
        try {
            GameMeta meta;
            using (var mstream = new MemoryStream(data)) {
                meta = Persistence.Serialize(new SerialReader(mstream), game);
                if (game != null) {
                    Debug.Log((DateTime.UtcNow - meta.UpdateTime).TotalHours.ToString("0.0") + " hours passed since last save");
                    // Tells the game it has started from loaded data after the whole stream has
                    // been read.
                    game.NotifyGameStart(true);
                }
            }
            this.NotifySaveCurrent(source, meta);
            if (Persistence.IsCloud(source))
                this.AllowCloud("Loading from cloud.", meta);
        } catch (System.Exception e) {
            Debug.LogError("Unable to load! " + e);
            Debug.LogException(e);
            if (!Persistence.IsCloud(source)) {
                Scene.Instance.Game.ShowMessage("Error","We are terribly sorry, but your save file is corrupt.\nWe've loaded as much as we can.\nEmail us at support@gamestudio.example to see what else we can do.");
                this.DisallowCloud("Local file corrupt.");
            }
        }
    }

    /// <summary>
    /// Serializes the game once and writes the same bytes to each allowed destination. A cloud
    /// write also needs saveCloud, and forceCloud skips the pre-save conflict check in
    /// TrySaveCloudData.
    /// </summary>
    public void PerformSave(bool saveCloud = true, bool forceCloud = false) {
        GameMeta meta = default(GameMeta);
        byte[] bytes;
        using (var mstream = new MemoryStream()) {
            var serial = new SerialWriter(mstream) {
                Version = Persistence.SerialVersion
            };
            meta = Persistence.Serialize(serial, Game.Instance);
            serial.Flush();
            mstream.Flush();
            Debug.Log("Data size: " + mstream.Length + " bytes");
            bytes = mstream.ToArray();
        }
        if (this.LocalSave.AllowSave)
            this.TrySaveLocalData(bytes, meta);
        if (this.CloudSave.AllowSave && saveCloud)
            this.TrySaveCloudData(bytes, meta, forceCloud, (result) => { });
    }    

    /// <summary>
    /// Deletes the main key and the first three backups, then forks the channel so any existing
    /// cloud save reads as another lineage.
    /// </summary>
    public void Clear() {
        const int maxSave = 4;
        for(var ii=0; ii < maxSave; ii++) {
            var sk = this.GetLocalSaveKey(ii);
            UnityEngine.PlayerPrefs.DeleteKey(sk);
        }
        UnityEngine.PlayerPrefs.Save();
        this.ForkLocal();
    }

    public void EnableCloudSave() {
        this.TryLoadCloud(Game.Instance, isexplicit: true);
    }

    public void AllowCloud(string reason, GameMeta meta) {
        this.CloudSave.AllowSave = true;
        this.CloudSave.Meta = meta;
    }

    /// <summary>
    /// Only clears the flag; the reason is not used in the shown code.
    /// </summary>
    public void DisallowCloud(string reason) {
        this.CloudSave.AllowSave = false;
    }

    /// <summary>
    /// Gives this install a new channel id, so saves made from now on no longer match older cloud
    /// data.
    /// </summary>
    public void ForkLocal() {
        UnityEngine.PlayerPrefs.SetString(Persistence.ChannelIdKey, Persistence.ChannelId = this.GenerateChannelId());
        UnityEngine.PlayerPrefs.Save();
    }

    /// <summary>
    /// Never throws on bad data: any read failure returns a meta marked corrupt, reporting it
    /// unless reportErrors is false.
    /// </summary>
    public GameMeta LoadGameMeta(byte[] data, LoadSource source, bool reportErrors=true) {
        GameMeta loadMeta = new GameMeta();
        try {
            loadMeta = this.ReadGameMeta(data);
        } catch (Exception e) {
            if (reportErrors) {
                Debug.LogError("Load meta failed because: "+e);
                // Shortens common type and message fragments so more of the trace fits in the 350
                // character analytics limit below.
                var cleanExc =  e.ToString()
                            .Replace("System.IO.BinaryReader","brdr")
                            .Replace("System.IO.","IO.")
                            .Replace("BinaryReader","BRdr")
                            .Replace("SerialReader.","SRdr.")
                            .Replace("SerialWriter.","SWrt.")
                            .Replace("Serializer.","Slr.")
                            .Replace("Serialize","Slz")
                            .Replace("0x00000","-")
                            .Replace("filename unknown","nofile")
                            .Replace("EndOfStreamException","EOSExc");
                if (cleanExc.Length > 350)
                    cleanExc = cleanExc.Substring(0, 350);
                    
                
                Analytics.CustomEvent("loaderror",new Dictionary<string,object>()
                {
                    {"error",cleanExc},
                    {"dlen",data.Length},
                    {"source",source.IsCloud ? "cloud" : "local"}
                });
                Debug.LogException(e);
            }
            loadMeta.IsCorrupt = true;
        }
        return loadMeta;
    }
    GameMeta ReadGameMeta(byte[] data) {
        int v;
        return this.ReadGameMeta(data, out v);
    }

    /// <summary>
    /// The reader starts at the current version, but Serialize replaces it with the version stored
    /// in the data, which is returned through serialVersion.
    /// </summary>
    GameMeta ReadGameMeta(byte[] data, out int serialVersion) {
        var reader = new SerialReader(new MemoryStream(data)) {
            Version = Persistence.SerialVersion
        };
        // No game instance is passed, so only the returned meta is produced.
        GameMeta meta = Persistence.Serialize(reader, null);
        serialVersion = reader.Version;
        return meta;
    }

    public GameMeta GetGameMeta(Game game) {
        return game.GetGameMeta();
    }

    /// <summary>
    /// Clears cloud data only if the query initializes.
    /// </summary>
    public void ClearCloudSave() {
        CloudQuery query = this.CreateCloudQuery();
        query.Begin((init) => {
            if (init)
                query.Clear();
        });
    }

    /// <summary>
    /// The callback receives null when the query fails to initialize or setup throws synchronously;
    /// otherwise it gets whatever Load produces.
    /// </summary>
    public void TryLoadCloudData(System.Action<byte[]> callback) {
        try {
            CloudQuery query = this.CreateCloudQuery();
            query.Begin((init) => {
                if (!init) {
                    if (callback != null)
                        callback(null);
                    return;
                }
                query.Load(callback);
            });
            return;
        } catch (System.Exception e) {
            Debug.LogError("Unable to load from cloud! " + e);
            Debug.LogException(e);
        }
        
        if (callback != null)
            callback(null);
    }

    /// <summary>
    /// Counts as a running Save for the icon until the query finishes. The callback runs only after
    /// an actual save attempt, not when initialization fails or when a newer cloud save is found.
    /// </summary>
    public void TrySaveCloudData(byte[] data, GameMeta meta, bool forceSave, System.Action<bool> callback) {
        var id = this.NotifyLoadBegin(LoadTypes.Save);
        CloudQuery query = this.CreateCloudQuery();
        query.Begin((init) => {
            if (!init) {
                this.NotifyLoadEnd(id);
                return;
            }
            System.Action dosave = () => {
                query.Save(data, meta, (save) =>
                {
                    this.NotifyLoadEnd(id);
                    if (save) {
                        this.NotifySaveCurrent(LoadSource.Cloud, meta, isSave: true);
                        this.FailedCloudSaves = 0;
                    }
                    else {
                        this.FailedCloudSaves++;
                    }

                    callback(save);
                });
            };
            // A non-forced save first reads the cloud copy and refuses to overwrite one that has
            // more play time than, or another channel than, the last known cloud meta; that copy
            // is handed to AttemptReload instead.
            if (forceSave) {
                dosave();
            } else {
                // First of all, load to make sure that there is no conflict.
                query.Load((load) => {
                    if (load != null && load.Length > 0) {
                        var meta2 = this.LoadGameMeta(load, LoadSource.Cloud);
                        if (meta2.PlayTime > this.CloudSave.Meta.PlayTime ||meta2.ChannelId != this.CloudSave.Meta.ChannelId) {
                            this.AttemptReload(load, LoadSource.Cloud, meta2);
                            this.NotifyLoadEnd(id);
                            return;
                        }
                    }
                    dosave();
                });
            }
        });
    }
    public CloudQuery CreateCloudQuery() {
        return new CloudQuery_GPG();
    }

    /// <summary>
    /// Returns null when the key is absent; otherwise decodes the stored Base64 text.
    /// </summary>
    public byte[] TryLoadLocalData(string saveKey) {
        if (!UnityEngine.PlayerPrefs.HasKey(saveKey))
            return null;
        var gamesave = UnityEngine.PlayerPrefs.GetString(saveKey);
        return System.Convert.FromBase64String(gamesave);
    }

    /// <summary>
    /// Writes only the main key; older copies reach the backup keys through NotifyLocalLoadSuccess.
    /// </summary>
    public void TrySaveLocalData(byte[] data, GameMeta meta) {
        var s64 = System.Convert.ToBase64String(data);
        UnityEngine.PlayerPrefs.SetString(Persistence.GameSaveKey,s64);
        UnityEngine.PlayerPrefs.Save();
        this.NotifySaveCurrent(LoadSource.Local, meta, isSave: true);
    }
    /// <summary>
    /// Autosaves once local play time since the last persist exceeds one minute, adding the cloud
    /// after ten minutes of play since the last cloud persist.
    /// </summary>
    public void Update() {
        if (this.LocalSave.PlaytimeSincePersist > Persistence.AutosaveIntervalLocal) {
            this.PerformSave(this.CloudSave.PlaytimeSincePersist > Persistence.AutosaveIntervalCloud);
        }
    }

    /// <summary>
    /// Animates the cloud icon through pivot, rotation and scale while saving, loading or logging
    /// in, and for 0.3 s afterwards.
    /// </summary>
    public void LateUpdate() {
        if (this.IMG_Cloud != null) {
            GPGames gpgames = GPGames.Instance;
            // Seconds since the first load began or the last load ended.
            var t = Time.time - this.loadTime;
            var tl = gpgames.TimeSinceLoggingIn;
            this.IMG_Cloud.enabled = this.IsLoading || gpgames.IsLoggingIn || t < 0.3f  || tl < 0.3f;
            var elTransform = this.IMG_Cloud.rectTransform;
            var defaultPivot = new UnityEngine.Vector2(0.5f,0.5f);   
            var defaultScale = UnityEngine.Vector3.one;   
            if (this.IsLoading || t < 0.3f) {
                var loaddir = (this.LastLoadType == LoadTypes.Save ? UnityEngine.Vector2.left : Vector2.up);
                // The pivot slides left for saves and up for loads; InverseLerp maps 0 to 0.3 s
                // onto 0 to 1, e.g. t of 0.15 gives 0.5. While loading the offset eases from 1 to
                // 0, and afterwards it eases back out from 0 to 1.
                defaultPivot += loaddir * (this.IsLoading ? Easing.PowerOut(1f,0f,2, Mathf.InverseLerp(0f, 0.3f, t)) : Easing.PowerIn(0f,1f,2, Mathf.InverseLerp(0f, 0.3f, t)));

                // Rocks up to 20 degrees, fading to zero one second into each two-second period,
                // since InverseLerp(1,0,peri) falls from 1 at 0 to 0 at 1.
                var peri = Mathf.Min(t,tl) % 2;
                elTransform.localRotation = Quaternion.AngleAxis(20 * Mathf.Sin(peri * 3f) * Mathf.InverseLerp(1,0,peri), Vector3.forward);
            } 
            if (gpgames.IsLoggingIn) {
                defaultScale *= Easing.PowerOut(0f,1f,2, Mathf.InverseLerp(0f, 0.3f, tl));
                var s = tl % 1;
                // Pulses the scale by up to 20 percent, decaying within each one-second cycle; at
                // s of 0.5 the factor is 1 plus 0.1 times sin(20).
                defaultScale *= 1 + 0.2f * Mathf.Sin(s * 40) * (1-s);

            } else if (tl < 0.3f && !this.IsLoading) {
                defaultScale *= Easing.PowerIn(1f,0f,2, Mathf.InverseLerp(0f, 0.3f, tl));
            }
            elTransform.pivot = defaultPivot;
            elTransform.localScale = defaultScale;
        }
    }

    /// <summary>
    /// Cloud saving stays off until the player answers. Choosing the cloud loads it and adopts its
    /// channel id; choosing local forks the channel and force-uploads the local game. Any other
    /// answer leaves cloud saving off.
    /// </summary>
    private void ShowCloudConflict(GameMeta loadMeta, GameMeta curMeta, byte[] data, Game game, Persistence.LoadSource source) {
        this.DisallowCloud("Await confirmation dialog response.");  
        if (this.DLG_CloudConflict == null)
            return;
        this.DLG_CloudConflict.InitialiseAndShow(curMeta, loadMeta, (result) => {
            if (result == DLG_CloudConflict.Results.Cloud) {
                this.LoadGame_DisplayError(data, game, source);
                UnityEngine.PlayerPrefs.SetString(Persistence.ChannelIdKey, Persistence.ChannelId = loadMeta.ChannelId);
                UnityEngine.PlayerPrefs.Save();
            } else if (result == DLG_CloudConflict.Results.Local) {
                this.ForkLocal();
                this.AllowCloud("User wishes to upload local file.", loadMeta);
                this.PerformSave(saveCloud:true,forceCloud:true);
            }
        });
    }


    /// <summary>
    /// After a good load of the main key, copies each backup one step older from the oldest down,
    /// e.g. 3 to 4, then 2 to 3, down to 0 to 1, so no key is overwritten before it is copied.
    /// </summary>
    void NotifyLocalLoadSuccess(int loadSlot) {
        if (loadSlot == 0) {
            for (var ii = Persistence.SaveKeeps; ii >= 1; ii--) {
                var newer = this.GetLocalSaveKey(ii-1);
                var older = this.GetLocalSaveKey(ii+0);
                if (!UnityEngine.PlayerPrefs.HasKey(newer))
                    continue;
                UnityEngine.PlayerPrefs.SetString(older,UnityEngine.PlayerPrefs.GetString(newer));
            }
        }
        // A backup slot was used, so the backups are left as they are.
        if (loadSlot > 0) {
            Debug.LogWarning("Using fallback save: " + Persistence.GameSaveKey+loadSlot);
        }
    }

    /// <summary>
    /// Marks the slot as persisted now and resets the counters that AttemptSaveGame uses to
    /// throttle saves.
    /// </summary>
    public void NotifySaveCurrent(LoadSource source, GameMeta meta, bool isSave = false) {
        var currentSlot = this.GetSaveSlot(source);
        currentSlot.LastPersist = System.DateTime.UtcNow;
        currentSlot.Meta = meta;
        currentSlot.LastIsSave = isSave;
        this.saveFrame = UnityEngine.Time.frameCount;
        this.ActionsSinceSave = 0;
    }

    private static GameMeta Serialize(Serializer serializer, Game game) {
        // Writers store the version and readers replace Version with the stored one; the ushort
        // cast keeps only the low 16 bits, so 15 stays 15.
        serializer.Version = serializer.SerializeInline((int)(ushort)serializer.Version);
        GameMeta meta = new GameMeta();
        Game.Serialize(serializer, game, ref meta);
        return meta;
    }



}
