using System;

/// <summary>
/// Keeps the game in one Play Games saved game. It needs a signed-in player, otherwise Begin
/// reports false.
/// </summary>
public class CloudQuery_GPG : CloudQuery {
    public const string SaveName = "GameSave";
    private bool isOpen;

    public override void Begin(Action<bool> onInit) {
        GPGames gpgames = GPGames.Instance;
        if (!gpgames.IsLoggedIn) {
            onInit(false);
            return;
        }
        gpgames.Client.OpenSavedGame(SaveName, (opened) => {
            this.isOpen = opened;
            onInit(opened);
        });
    }

    /// <summary>
    /// Does nothing unless Begin succeeded: the failed Begin was already the answer.
    /// </summary>
    public override void Load(Action<byte[]> callback) {
        if (!this.isOpen)
            return;
        GPGames.Instance.Client.ReadSavedGame(SaveName, callback);
    }

    public override void Save(byte[] data, GameMeta meta, Action<bool> callback) {
        if (!this.isOpen) {
            callback(false);
            return;
        }
        GPGames.Instance.Client.WriteSavedGame(SaveName, data, meta.ToString(), meta.PlayTime, callback);
    }

    public override void Clear() {
        if (this.isOpen)
            GPGames.Instance.Client.DeleteSavedGame(SaveName);
    }
}
