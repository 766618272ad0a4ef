/*
 * Collects completion callbacks in the static OnComplete delegate and fires them all with true
 * after a short Invoke delay, when a store review is requested or AppstoreClosed is called. In the
 * editor, OpenAppInStore completes at once instead.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class AppstoreHandler : MonoBehaviour
{
    public static AppstoreHandler Instance;
    public static Action<bool> OnComplete;

    public AppstoreHandler()
    {
        Instance = this;
    }

    public static AppstoreHandler Require() { return Instance; }

    public void OnEnable()
    {
        gameObject.name = "~AppstoreHandler";
    }

    public void OpenAppInStore(string appId, Action<bool> onComplete)
    {
		if (Application.isEditor) 
		{
			Debug.Log("AppstoreHandler:: Cannot open Appstore in Editor.");
			onComplete(true);
			return;
		}

        OnComplete += onComplete;
    }

    public void OpenStoreReview(string appId, Action<bool> onComplete)
    {
        OnComplete += onComplete;
        CallCallbacks(0.5f);
    }

    void _CallCallbacks()
    {
        Action<bool> temp = AppstoreHandler.OnComplete;
        // Clearing before invoking means each queued callback runs once, and callbacks added
        // during the call wait for the next flush.
        AppstoreHandler.OnComplete = null;
        if (temp != null)
        {
            temp(true);
        }
    }
    void CallCallbacks(float delay = 0)
    {
        // Invoke finds the method by its name string, so renaming _CallCallbacks silently stops
        // callbacks.
        Invoke("_CallCallbacks", delay);
    }

    public void AppstoreClosed()
    {
        Debug.Log("AppstoreHandler:: Appstore closed.");
        CallCallbacks(0.1f);
    }
}
