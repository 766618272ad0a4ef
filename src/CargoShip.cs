/*
 * Moves a cargo ship along a track over a sphere on repeated trips, each with a 10% chance of
 * carrying a coin. Update schedules trips and places the visuals, and NotifyTapped pays out the
 * coin and hides it.
 */
using UnityEngine;

public class CargoShip : StageEntity {
												 
	public const float CoinChance = 0.1f;

	public Track Track;
	public Transform Visuals;
	public Transform SphereTransform;
	public float Radius = 22f;
												 
	public float Speed = 0.5f;
													 
	public float DelayMin = 5f;
													  
	public float DelayMax = 15f;
												  
	public float Height;
							  
	public Transform CoinPivot;
													
	private float startTime;
														  
	private int hasCoins;
					

	public override bool CanBeInteractedWith {
		get {
			return hasCoins > 0;
		}
	}

	public void Start() {
		startTime = float.MinValue;
	}
	public void Update() {
		// A trip lasts Track.Length / Speed seconds from startTime, e.g. Length 10 at Speed 0.5
		// gives 20 seconds, and then the next start is set a random delay ahead. The
		// float.MinValue set in Start makes the first frame schedule a trip at once.
		if (Time.time > startTime + Track.Length / Speed) {
			startTime = Time.time + Random.Range(DelayMin, DelayMax);
			hasCoins = Random.value < CoinChance ? 1 : 0;
			CoinPivot.gameObject.SetActive(hasCoins > 0);
		}
		Visuals.gameObject.SetActive(Time.time > startTime);
		if (Visuals.gameObject.activeSelf) {
			float dt = Time.time - startTime;
			Track.TrackPosition pos = new Track.TrackPosition(Track, dt * Speed - 1f);
												 
			Vector3 p0 = SnapToSurface( pos.GetWorldPositionAt(0f) );
			pos.Add(2f);
													 
			Vector3 p = SnapToSurface( pos.GetWorldPositionAt(0f) );
															   
			// The two samples lie 2 track units apart on the sphere; the ship sits 60% of the way
			// toward the forward one and faces it, with the outward sphere direction as up.
			Visuals.position = Vector3.Lerp(p0, p, 0.6f);
										
			Visuals.LookAt(p, p0 - SphereTransform.position);
		}
	}

								 
	private Vector3 SnapToSurface(Vector3 pos) {
		return SphereTransform.TransformPoint( SphereTransform.InverseTransformPoint(pos).normalized * Radius );
	}

	public override float GetDistance2ToRay(Ray mray)
	{
		return mray.DistanceSqrTo(Visuals.position);
	}

	public override void NotifyTapped(Ray mray)
	{
		if (hasCoins > 0) {
			Game.Instance.NotifyCoinIncome(hasCoins, -1, 0.5f);
			Game.Instance.NotifyCoin(CoinPivot.position, 0f);
			hasCoins = 0;
			CoinPivot.gameObject.SetActive(hasCoins > 0);
		}
		base.NotifyTapped(mray);
	}
}
