using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Health bar over an alien-mode entity, cloned from UIGAlien.HPBarPrefab and placed by the
/// entity every frame. ChargeBar is a filled image; the entity sets its colour.
/// </summary>
public class UIHPBar : MonoBehaviour
{
    public Image ChargeBar;
    public float HideDuration = 0.2f;

    private bool hiding;
    private float hideStart;
    private Vector3 shownScale;

    public void SetCharge(float hp, float maxHp)
    {
        ChargeBar.fillAmount = maxHp > 0 ? Mathf.Clamp01(hp / maxHp) : 0;
    }

    /// <summary>
    /// After delay seconds the bar shrinks away over HideDuration and is then destroyed. The
    /// caller drops its reference at once.
    /// </summary>
    public void BeginHide(float delay)
    {
        hiding = true;
        hideStart = Time.time + delay;
        shownScale = transform.localScale;
        Destroy(gameObject, delay + HideDuration);
    }

    public void Update()
    {
        if (hiding)
            transform.localScale = shownScale * Mathf2.Unlerp(hideStart + HideDuration, hideStart, Time.time);
    }
}
