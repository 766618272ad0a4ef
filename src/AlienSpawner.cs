using UnityEngine;

public class AlienSpawner : AlienBuilding
{
	public AGrunt GruntPrefab;

	private AGrunt gruntInstance;

	public Transform RallyPoint;

	public float RallyRange = 3f;

	private float lastSpawnTime = -1f;

	public float TimeSinceSpawn
	{
		get
		{
			return Time.time - lastSpawnTime;
		}
	}

	public new void Update()
	{
		base.Update();

		// Holding the spawn time at "now" while the grunt lives means the 10s countdown starts
		// when it dies.
		if (gruntInstance != null && !gruntInstance.IsDead)
		{
			// keep up to date while it is alive
			lastSpawnTime = Time.time;
		}

		if (!IsDead)
		{
			// pause spawn timer while we are doing something
			float sinceIdle = Mathf.Min(TimeSinceDead, TimeSinceSpawn);

			if (((sinceIdle > 10f) && (gruntInstance == null)) && (GruntPrefab != null))
			{
				gruntInstance = UnityExt.Instantiate(GruntPrefab, Stage.transform, true, false);
				// The grunt spawns 1 unit along the local -z axis, snapped onto the NavMesh.
				Vector3 spawnPos = AlienStage.GetNearestPoint(transform.TransformPoint(new Vector3(0f, 0f, -1f)));
				if (gruntInstance.Agent != null)
				{
					// important so the agent doesn't have a *delayed* destination switch
					gruntInstance.Agent.Warp(spawnPos);
				}
				else
				{
					gruntInstance.transform.position = spawnPos;
				}

				gruntInstance.SetRallyPoint(RallyPoint!=null?RallyPoint:transform, RallyRange);

				// kick off our rally point immediately
				Vector3 rallyPos = AlienStage.GetNearestPoint(transform.TransformPoint(0f, 0f, -2f));
				gruntInstance.SetTarget(new AlienStage.Target(rallyPos));
				this.Stage.AddItem(gruntInstance);
			}
		}
	}
}
