using UnityEngine;

public class TURL : TaskItem
{
  public string iOSURL;
  public string AndroidURL;
  public string WindowsURL;

  public string GetURL()
  {
    string url = null;
#if UNITY_IOS
    url = iOSURL;
#elif UNITY_WSA || UNITY_WINRT
    url = WindowsURL;
#else
    url = AndroidURL;
#endif
    return TaskManager.GetForInstance(this).FillPlaceholders(url);
  }

  public override bool GetIsReady()
  {
    return !string.IsNullOrEmpty(GetURL());
  }

  public override void Begin(System.Action<bool> onComplete)
  {
    if (onComplete != null)
      onComplete(true);

    Application.OpenURL(GetURL());
  }
}
