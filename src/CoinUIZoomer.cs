/*
 * Flies copies of Prefab from one tracked point to another across the UI. AddInstance spawns the
 * copies under this object, stores their timing in an Instance and switches the object on.
 * LateUpdate then maps both endpoints to screen space every frame through GetScreenPosition,
 * scatters each copy outward and pulls it into the target. It destroys each copy when that copy's
 * own staggered progress reaches one. The object switches itself off once no instances remain, so
 * AddInstance is what wakes it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CoinUIZoomer : MonoBehaviour {

	// prefabs & settings
	public Transform Prefab;
	public AudioSourceRandomizer Sound_InstanceEnd;

	// values & objects
	private List<Instance> instances = new List<Instance>();

	// handlers
	public void AddInstance( Position from, Position to, float delay, float duration, int count ) {
		// count must be at least one, because Scale is read from visuals[0].
		Transform[] visuals = new Transform[count];
		for ( int i = 0 ; i < count ; i++ ) {
			Transform visual = UnityExt.Instantiate(Prefab, transform, false);
			int layer = Scene.Instance.CameraManager.UICamera.gameObject.layer;
			if ( visual.gameObject.layer != layer ) {
				visual.SetLayer(layer);
				visual.localScale *= 200;	// lol okay this SUPER super works
			}
			visuals[i] = visual;
		}
		var instance = new Instance {
			From = from,
			To = to,
			BeginTime = Time.time + delay,
			EndTime = Time.time + delay + duration,
			Visuals = visuals,
			Scale = visuals[0].localScale,
			Seed = UnityEngine.Random.Range(0, 10000)
		};
		instances.Add(instance);
		gameObject.SetActive(true);
	}
	public Vector3 GetScreenPosition( Position pos ) {
		CameraManager cams = Scene.Instance.CameraManager;
		Vector3 worldPosition = pos.Space.TransformPoint(pos.LocalOffset);
		int layer = pos.Space.gameObject.layer;
		// The camera is chosen by the layer of pos.Space, checking UI, then main, then overlay;
		// any other layer logs an error and returns the raw world position.
		Camera fromCamera = layer == ( cams.UICamera.gameObject.layer ) ?
				cams.UICamera : (
				layer == cams.MainCamera.gameObject.layer ?
				cams.MainCamera : (
				layer == cams.OverlayCamera.gameObject.layer ?
				cams.OverlayCamera : null ) ) ;
		if ( fromCamera == null ) {
			Debug.LogError("Camera is null!");
			return worldPosition;
		}
		Vector3 screenPosition = fromCamera.WorldToScreenPoint( worldPosition );
		return screenPosition;
	}

	public void LateUpdate() {
		if ( instances.Count == 0 ) {
			gameObject.SetActive(false);
		}
		float last = Time.time - Time.deltaTime;
		float curr = Time.time;
		var cams = Scene.Instance.CameraManager;
		var randState = UnityEngine.Random.state;	// so we dont destroy general randomness for better visuals!
		for ( int e = 0 ; e < instances.Count ; e++ ) {
			var group = instances[e];
			float dist = 0.15f;
			float lastEnd = group.EndTime - dist;
			// Fires once per group, on the frame that crosses 0.15 s before EndTime.
			if ( curr > lastEnd && last <= lastEnd ) {
				Sound_InstanceEnd.PlayOrNull();
			}

			if ( Time.time >= group.EndTime ) {
				for ( int v = 0 ; v < group.Visuals.Length ; v++ ) {
					if ( group.Visuals[v] != null ) {
						Destroy( group.Visuals[v].gameObject );
					}
				}
				// e-- keeps the index on the element that shifted into the removed slot.
				instances.RemoveAt(e--);
				continue;
			}
			// Reseeding with the group's fixed Seed makes insideUnitCircle return the same offsets
			// every frame, so each copy keeps its scatter direction; the global state is restored
			// after the loop.
			UnityEngine.Random.InitState(group.Seed);
			for ( int p = 0 ; p < group.Visuals.Length ; p++ ) {
				// Drawn before the null check so each index keeps its offset after earlier copies
				// are destroyed.
				Vector2 rp = UnityEngine.Random.insideUnitCircle;
				float localP = Mathf.InverseLerp(group.BeginTime, group.EndTime, Time.time );
				if ( group.Visuals.Length > 1 ) {
					// Staggers arrival: with 5 copies perc is p/4, so copy 0 finishes at 0.8 of
					// the group time and copy 4 at 1.0; at group progress 0.4, copy 0 is at 0.5.
					float perc = (float)p / ( group.Visuals.Length - 1 );
					localP = Mathf.InverseLerp(0, Mathf.Lerp(0.8f, 1f, perc), localP );
				}
				var visual = group.Visuals[p];
				if ( visual == null ) {
					continue;
				}
				if ( localP >= 1 ) {
					Destroy(visual.gameObject);
					group.Visuals[p] = null;
					continue;
				} else if ( !visual.gameObject.activeSelf ) {
					if ( localP <= 0 ) {
						continue;
					}	
					visual.gameObject.SetActive(true);
				}

				Vector3 fm = GetScreenPosition(group.From),
						to = GetScreenPosition(group.To),
						cm = fm;
				// endTime stays 0 until progress 0.6 and reaches 1 at the end, so the pull toward
				// the target and the shrink toward 0.3 happen in the last 40%, while the outward
				// scatter of up to 70 screen units spans the whole time.
				float endTime = Mathf.InverseLerp(0.6f, 1f, localP);
				cm += (rp * Easing.PowerOut(0, 70, 4, localP)).Z(0);
				cm = Vector3.Lerp( cm, to,
						Easing.PowerIn(0, 1, 3, endTime) );
				Vector3 cmWorld = cams.UICamera.ScreenPointToRay(cm).ProjectTo(Vector3.forward, 10);
				visual.transform.position = cmWorld;
				visual.transform.localRotation = Quaternion.AngleAxis(
						Easing.PowerOut(-310f, 0, 7, localP), Vector3.forward);
				visual.transform.localScale = group.Scale *
						Easing.PowerOut(0, 1, 8, localP) *
						Easing.PowerIn(1, 0.3f, 4, endTime);
			}
		}
		UnityEngine.Random.state = randState;
	}



	/// <summary>
	/// The implicit conversion lets a Transform be passed with zero offset; Space's layer picks the
	/// camera in GetScreenPosition.
	/// </summary>
	public struct Position {
		public Transform Space;
		public Vector3 LocalOffset;

		public static implicit operator Position( Transform t ) {
			return new Position {
				Space = t,
				LocalOffset = Vector3.zero
			};
		}
	}
	public class Instance {
		public Position From;
		public Position To;
		public float BeginTime, EndTime;
		public Transform[] Visuals;
		public int Seed;
		public Vector3 Scale;
	}

}
