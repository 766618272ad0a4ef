/*
 * Animates a menu scene in which enemies slide sideways across their parent rect, and each turret
 * turns toward the nearest enemy and fires bursts of bullets at it. Update moves enemies first,
 * then aims and spawns, then moves bullets. Each bullet therefore targets where its enemy is this
 * frame and is placed in the same frame it spawns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SilhouetteAnim : MonoBehaviour
{
  /// <summary>
  /// Seconds for one crossing; the offset then wraps back to the spawn point.
  /// </summary>
  public const float FlyDuration = 35f;

  public RectTransform BulletPrefab;

  public List<MenuAnim_Turret> Turrets;

  public List<EnemyInstance> enemies = new List<EnemyInstance>();

  private List<BulletInstance> bullets = new List<BulletInstance>();

  public void Start()
  {
    // The prefab is only a template for clones, so it is hidden here.
    BulletPrefab.gameObject.SetActive(false);
  }

  public void Update()
  {
    //Move all targets across the board
    for (int i = 0; i < enemies.Count; ++i)
    {
      EnemyInstance instance = enemies[i];
      float pTime = Time.time - instance.SpawnTime;
      RectTransform pRect = (RectTransform)instance.Visuals.parent;
      Rect rect = pRect.rect.Expand(100, 0, 100, 0);
      Vector2 initPos = instance.SpawnPosition;
      // Enemies spawned on the left half move right, others move left.
      int dir = initPos.x < 0.5f ? 1 : -1;
      // Repeat wraps the offset into 0..1, so at 17.5 s the offset is 0.5 in normalized rect units
      // and at 35 s it restarts.
      instance.Visuals.anchoredPosition = rect.Lerp(initPos + new Vector2(dir * Mathf.Repeat(pTime / FlyDuration, 1), 0));
    }

    //Rotate & shoot with turrets
    for (int t = 0; t < Turrets.Count; ++t)
    {
      MenuAnim_Turret turret = Turrets[t];

      //First find the closest target
      float distance = float.MaxValue;
      // With an empty list closestEnemy stays null, and the turret neither turns nor fires.
      EnemyInstance closestEnemy = null;
      for (int i = 0; i < enemies.Count; ++i)
      {
        // Squared distance is enough to pick the nearest enemy.
        float sqrDistance = (enemies[i].Visuals.position - turret.Pivot.position).sqrMagnitude;
        if (sqrDistance < distance)
        {
          distance = sqrDistance;
          closestEnemy = enemies[i];
        }
      }
      if (closestEnemy == null)
        continue;

      //Rotate towards this enemy
      turret.Pivot.rotation = Quaternion.RotateTowards(turret.Pivot.rotation,
        Quaternion.LookRotation(Vector3.forward, closestEnemy.Visuals.position - turret.Pivot.position),
        Time.deltaTime * 120);

      //Spawn bullets
      float desync = t * 0.8f;
      // Each turret fires a burst every 4 s, shifted by 0.8 s per index, with five bullets due at
      // 0, 0.2 … 0.8 s after curGroup. Comparing the count due last frame with the count due now
      // spawns the bullets whose slot passed in between. For example, for turret 0 at time 8.25
      // with deltaTime 0.1, preBullets is ceil(0.75)=1 and bullets is ceil(1.25)=2, so bullet 1
      // spawns with SpawnTime 8.2.
      float curGroup = Mathf.Floor((Time.time + desync) / 4) * 4 - desync;
      float preTime = Time.time - Time.deltaTime - curGroup;
      float bulletTime = Time.time - curGroup;
      int preBullets = Mathf.Clamp(Mathf.CeilToInt(preTime * 5), 0, 5);
      int bullets = Mathf.Clamp(Mathf.CeilToInt(bulletTime * 5), 0, 5);
      for (int i = preBullets; i < bullets; ++i)
      {
        this.bullets.Add(new BulletInstance
        {
          SpawnPosition = turret.FirePoint.position,
          SpawnForward = turret.FirePoint.up,
          Visuals = UnityExt.Instantiate(BulletPrefab, transform, true, false),
          TargetPosition = closestEnemy.Visuals.position,
          Swing = UnityEngine.Random.insideUnitCircle * 0.15f + new Vector2(0, -0.2f),
          SpawnTime = curGroup + i / 5f,
        });
      }
    }

    //Move bullets
    for (int i = 0; i < bullets.Count; ++i)
    {
      BulletInstance bullet = bullets[i];
      float dTime = Time.time - bullet.SpawnTime;
      Vector3 delta = bullet.TargetPosition - bullet.SpawnPosition;
      float dist = delta.magnitude;
      float velocity = 3;
      // At 3 units per second, a target 6 units away takes 2 s.
      float flyDuration = dist / velocity;
      float timeN = dTime / flyDuration;
      if (timeN >= 1)
      {
        Destroy(bullet.Visuals.gameObject);
        // The i-- stops the loop from skipping the bullet that shifts into this slot.
        bullets.RemoveAt(i--);
      }
      else
      {
        Vector3 position = GetPositionAt(bullet, timeN);
        Vector3 nextPos = GetPositionAt(bullet, timeN + 0.1f);
        bullet.Visuals.position = position;
        // Sets the up axis perpendicular to the direction toward a point slightly further along
        // the path.
        bullet.Visuals.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.Cross(Vector3.forward, nextPos - position));
      }
    }
  }

  private Vector3 GetPositionAt(BulletInstance bullet, float timeN)
  {
    // Clamping keeps the look-ahead sample near the end on the target point.
    timeN = Mathf.Clamp01(timeN);
    return Vector3.Lerp(bullet.SpawnPosition + bullet.SpawnForward * timeN * 1,
      bullet.TargetPosition + bullet.Swing * Easing.PowerIn(1, 0, 6, timeN),
      Easing.PowerInOut(0, 1, 2, timeN));
  }

  [Serializable]
  public class EnemyInstance
  {
    public RectTransform Visuals;
    public Vector2 SpawnPosition;
    public float SpawnTime;
  }

  [Serializable]
  public class BulletInstance
  {
    public RectTransform Visuals;
    public Vector3 SpawnPosition;
    public Vector3 SpawnForward;
    public Vector3 TargetPosition;
    public Vector3 Swing;
    public float SpawnTime;
  }
}
