using System;

/// <summary>
/// One cloud-save session. Begin opens the save and reports whether it can be used; Load, Save and
/// Clear then act on it. Results may arrive on a later frame.
/// </summary>
public abstract class CloudQuery {
    public abstract void Begin(Action<bool> onInit);

    /// <summary>
    /// Gives null on failure and an empty array when nothing has been saved yet.
    /// </summary>
    public abstract void Load(Action<byte[]> callback);

    /// <summary>
    /// The meta describes the save to the service (its text and played time).
    /// </summary>
    public abstract void Save(byte[] data, GameMeta meta, Action<bool> callback);

    public abstract void Clear();
}
