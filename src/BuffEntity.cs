using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An area the player drags over the stage with a hard press. Towers inside it are buffed (double
/// income). It lasts Duration seconds after the finger is lifted, then ends through Stage.EndBuff.
/// </summary>
public class BuffEntity : MonoBehaviour
{
    private const float Radius = 2;
    private const float Duration = 5;

    private Stage stage;
    private bool dragging;
    private float endTime;
    private List<Tower> buffed = new List<Tower>();

    public void Initialise(Stage s)
    {
        stage = s;
        dragging = true;
    }

    public void UpdateDrag(Vector3 p)
    {
        transform.position = p;
        UpdateBuffed();
    }

    public void EndDrag()
    {
        dragging = false;
        endTime = Time.time + Duration;
    }

    public void Update()
    {
        if (stage == null)
            return;

        UpdateBuffed();
        if (!dragging && Time.time >= endTime)
        {
            stage.EndBuff(this);
        }
    }

    /// <summary>
    /// Called by Stage.EndBuff: unbuffs the towers and removes the area.
    /// </summary>
    public void End()
    {
        for (int i = 0; i < buffed.Count; ++i)
        {
            if (buffed[i] != null)
                buffed[i].SetBuffed(false);
        }
        buffed.Clear();
        stage = null;
        Destroy(gameObject);
    }

    /// <summary>
    /// Inside the radius, measured on the ground plane.
    /// </summary>
    public bool IsBuffed(Tower t)
    {
        return (t.transform.position - transform.position).XZ().sqrMagnitude <= Radius * Radius;
    }

    /// <summary>
    /// The buffed towers' base income per second, which the buff adds once more.
    /// </summary>
    public float EstimateAdditionalBaseIncome()
    {
        float income = 0;
        for (int i = 0; i < buffed.Count; ++i)
        {
            if (buffed[i] != null)
                income += buffed[i].Type.EstimateAverageIncome();
        }
        return income;
    }

    private void UpdateBuffed()
    {
        if (stage == null)
            return;

        for (int i = 0; i < stage.Towers.Count; ++i)
        {
            var tower = stage.Towers[i];
            if (tower == null)
                continue;

            bool inside = IsBuffed(tower);
            if (inside != buffed.Contains(tower))
            {
                tower.SetBuffed(inside);
                if (inside)
                    buffed.Add(tower);
                else
                    buffed.Remove(tower);
            }
        }
    }
}
