using System;
using UnityEngine;
using UnityEngine.UI;

public class TaskManager : MonoBehaviour
{
  public string iOSAppId;
  public string AndroidAppId;
  public TaskItem[] Tasks;

  public void Awake()
  {
    RequireTasks();
  }

  public void RequireTasks()
  {
    if (Tasks == null || Tasks.Length == 0)
      Tasks = GetComponentsInChildren<TaskItem>(true);
  }

  public string GetAppId()
  {
#if UNITY_IOS
    return iOSAppId;
#else
    return AndroidAppId;
#endif
  }

  /// <summary>
  /// Replaces some known keywords in given URL like {{AppId}}.
  /// </summary>
  public string FillPlaceholders(string url)
  {
    if (url.Contains("{{AppId}}"))
      url = url.Replace("{{AppId}}", GetAppId() ?? string.Empty);
    return url;
  }

  public static TaskManager GetForInstance(TaskItem task)
  {
    return task.GetComponentInParent<TaskManager>();
  }

  public static void Serialize(Serializer serializer, TaskManager manager)
  {
    if (manager != null)
      manager.RequireTasks();
    int taskCount = manager != null ? manager.Tasks.Length : 0;
    serializer.Serialize(ref taskCount);
    for (int u = 0; u < taskCount; ++u)
    {
      //Serialize the file id so we can reference an identical task after updating the game while the task still exists
      TaskItem task = manager != null && u < manager.Tasks.Length ? manager.Tasks[u] : null;
      string fileId = task != null ? task.FileID : string.Empty;
      if (serializer.Serialize(ref fileId) && manager != null)
      {
        //If it does not exist anymore, log
        task = null;
        for (int j = 0; j < manager.Tasks.Length; ++j)
        {
          if (manager.Tasks[j].FileID == fileId)
          {
            task = manager.Tasks[j];
            break;
          }
        }
        if (task == null)
          Debug.LogError("Unable to find task " + fileId);
      }


      int cmpl = serializer.SerializeInline(task != null ? task.CompleteCount : 0);
      if (task != null) task.CompleteCount = cmpl;
      if (serializer.Version >= 7)
      {
        int claim = serializer.SerializeInline(task != null ? task.ClaimedCount : 0);
        if (task != null) task.ClaimedCount = claim;
      }
    }
  }
}
