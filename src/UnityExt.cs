using UnityEngine;

public static class UnityExt
{
    /// <summary>
    /// Clones original's object under parent (null for the scene root). With activate the clone
    /// is made active, so it wakes up at once. Without it the clone is born inactive and never
    /// wakes until the caller activates it, which lets the caller set it up first. For that,
    /// original is switched off for the moment of cloning if it is active. worldPositionStays
    /// keeps original's world placement; otherwise its local placement is applied under parent.
    /// </summary>
    public static T Instantiate<T>(T original, Transform parent, bool activate = true, bool worldPositionStays = false) where T : Component
    {
        GameObject source = original.gameObject;
        bool switchOff = !activate && source.activeSelf;
        if (switchOff)
            source.SetActive(false);

        T clone = Object.Instantiate(original, parent, worldPositionStays);

        if (switchOff)
            source.SetActive(true);
        else if (activate)
            clone.gameObject.SetActive(true);

        return clone;
    }
}
