/*
 * Pairs tasks with a purchasable item and its visuals. Lookups are linear and return the first
 * match or null.
 */
using System.Collections.Generic;

public class TaskPurchaseBridge<T, V> where T : class
{
  public List<TaskPurchasable> purchasables = new List<TaskPurchasable>();
  public int Count { get { return purchasables.Count; } }
  public TaskPurchasable this[int index] { get { return purchasables[index]; } }

  public TaskPurchasable GetForTask(TaskItem task)
  {
    for (int i = 0; i < purchasables.Count; ++i)
    {
      // Matches by reference.
      if (purchasables[i].Task == task)
        return purchasables[i];
    }

    return null;
  }

  public TaskPurchasable GetForItem(T item)
  {
    for (int i = 0; i < purchasables.Count; ++i)
    {
      // Because T is a class, this is a reference comparison.
      if (purchasables[i].Item == item)
        return purchasables[i];
    }

    return null;
  }

  /// <summary>
  /// Duplicates are not checked, so adding the same task twice makes a second entry.
  /// </summary>
  public TaskPurchasable Add(TaskItem task)
  {
    var item = new TaskPurchasable()
    {
      Task = task,
    };
    purchasables.Add(item);
    return item;
  }

  public void Remove(TaskPurchasable titem)
  {
    purchasables.Remove(titem);
  }

  public class TaskPurchasable
  {
    public TaskItem Task;
    public V Visuals;
    public T Item;
    /// <summary>
    /// True once the task is no longer ready for invoke.
    /// </summary>
    public bool Expired { get { return !Task.GetReadyForInvoke(); } }
  }
}
