using UnityEngine;

/// <summary>
/// The "+N" pop-up of an income. It rises and shrinks away, then goes back to its stage's pool.
/// </summary>
public class IncomeDisplay : MonoBehaviour
{
    public TextMesh Text;
    private const float Duration = 1;
    private const float Rise = 1;

    [HideInInspector]
    public Stage Stage;

    private Vector3 startPos;
    private float startTime;

    /// <summary>
    /// The pop-up stays hidden for delay seconds.
    /// </summary>
    public void Initialise(string text, Vector3 pos, float delay)
    {
        Text.text = text;
        startPos = pos;
        startTime = Time.time + delay;
        Update();
    }

    public void Update()
    {
        float t = (Time.time - startTime) / Duration;
        transform.position = startPos + Vector3.up * Easing.PowerOut(0, Rise, 2, Mathf.Clamp01(t));
        // Hidden during the delay, then shrinks away over the last quarter.
        transform.localScale = Vector3.one * (t < 0 ? 0 : Easing.PowerIn(1, 0, 2, Mathf2.Unlerp(0.75f, 1, t)));

        if (t >= 1 && Stage != null)
        {
            Stage.ReturnIncomeDisplay(this);
        }
    }
}
