/*
 * Opens the app's store page through AppstoreHandler when one is available; otherwise it opens the
 * URL as TURL does.
 */
using UnityEngine;

public class TOpenApp : TURL
{
  public string iOSAppId;

  public override void Begin(System.Action<bool> onComplete)
  {
    AppstoreHandler appstoreHandler = AppstoreHandler.Require();
    if (appstoreHandler != null)
    {
      appstoreHandler.OpenAppInStore(iOSAppId, onComplete);
    }
    else
      base.Begin(onComplete);
  }
}
