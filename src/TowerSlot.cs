/*
 * Holds at most one Tower as a child and counts reasons it is taken (a bound tower plus Lock
 * calls) in lockedCount. Bind reparents a tower here and powers it; when the tower keeps its world
 * position, Update eases its local offset toward zero, fires a slam effect at 0.27 seconds of
 * powered time, and fades in a crack sprite once the tower has landed. Unbind returns the tower to
 * the stage world and unpowers it.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using static ExtMethods;

public class TowerSlot : MonoBehaviour
{
    public Tower Tower;
    public Stage Stage;
    /// <summary>
    /// Zero means free; Bind and Lock add one, Unbind and Unlock take one, so calls must be paired.
    /// </summary>
    private int lockedCount = 0;

    public SpriteRenderer CrackScar;

    public AudioSourceRandomizer SlamSound;

    public Color HighlightColor = Color.white;
    public Color OccupiedColor = Color.white;
    public Color VacantColor = Color.white;
    public Color LockedColor = Color.white;

    public bool Available => lockedCount == 0;

    public void Awake()
    {
        Tower = GetComponentInChildren<Tower>();
        // A tower placed under the slot ahead of time counts as a binding.
        if (Tower != null) lockedCount++;
        UpdateColor();
    }

    public void OnEnable()
    {

    }
    public void OnDisable()
    {

    }

    public void Bind(Tower tower, bool preservePos = false)
    {
        Tower = tower;
        // Keeps world position so the tower visibly flies into place through Update.
        if (preservePos) tower.transform.SetParent(transform, true);
        else
        {
            tower.transform.SetParent(transform, false);
            tower.transform.localPosition = Vector3.zero;
            tower.transform.localRotation = Quaternion.identity;
        }

        tower.transform.localScale = Vector3.one;

        Tower.NotifyPowered(true);

        lockedCount++;
        UpdateColor();
    }
    public void Unbind(Tower tower)
    {
        lockedCount--;

        Tower.NotifyPowered(false);
        Tower.transform.SetParent(Stage.World.transform, true);
        Tower = null;
        UpdateColor();
    }

    public void NotifySlam(bool sound = true)
    {
        Stage.Camera.Shake(0.05f, 0.1f);
        if (sound && SlamSound != null) SlamSound.Play(transform.position, 0, 1);
        if (Stage.SmokeParticles != null)
        {
            Stage.SmokeParticles.transform.position = transform.position;
            Stage.SmokeParticles.Emit(15);
        }
    }

    public void Update()
    {
        if (Tower != null)
        {
            Vector3 currPos = Tower.transform.localPosition;
            if(currPos != Vector3.zero)
            {
                float towerTime = Tower.TimeSincePowered;
                // X and Z share an in-out curve started 0.1 s ahead, while Y uses a steeper
                // ease-in, so the tower drifts over first and drops last; each frame scales the
                // remaining offset by 1 minus progress.
                float progX = Easing.StatefulPowerInOut(towerTime + 0.1f, Time.deltaTime, 0.3f, 2);
                float progY = Easing.StatefulPowerIn(towerTime, Time.deltaTime, 0.3f, 3);
                currPos.x *= 1 - progX;
                currPos.y *= 1 - progY;
                currPos.z *= 1 - progX;
                Tower.transform.localPosition = currPos;

                if (!(Tower is TowerBox))
                {
                    Tower.transform.localRotation = Quaternion.Lerp(Tower.transform.localRotation, Quaternion.identity, progX);
                }

                // Fires once, on the frame powered time crosses 0.27 s.
                if (towerTime >= 0.27f && towerTime - Time.deltaTime < 0.27f) NotifySlam();
            }
        }
        if(CrackScar != null)
        {
            // Shown when the tower is within about 0.14 units of the slot centre (squared distance
            // 0.02).
            bool scarShown = Tower != null && Tower.transform.localPosition.sqrMagnitude < 0.02f;

            Color mod = CrackScar.color;
            // Alpha moves 10 per second, so a full fade takes 0.1 s; the renderer is turned off at
            // zero alpha.
            mod.a = Mathf.MoveTowards(mod.a, scarShown ? 1 : 0, Time.deltaTime * 10);
            bool visible = mod.a > 0;
            CrackScar.enabled = visible;
            if(visible) CrackScar.color = mod;
        }
    }

    public void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(transform.position + new Vector3(0, 0.5f, 0), new Vector3(1, 1, 1));
    }

    private void UpdateColor()
    {
    }

    public void Lock()
    {
        lockedCount++;
        UpdateColor();
    }
    public void Unlock()
    {
        lockedCount--;
        UpdateColor();
    }

    public void SetHighlighted(bool value)
    {
    }

    public StageMeta.TowerMeta GetMeta()
    {
        // An empty slot yields the default TowerMeta.
        return Tower != null ? Tower.GetMeta() : default;
    }
}
