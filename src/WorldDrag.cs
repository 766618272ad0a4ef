/*
 * Pans a camera over the XZ plane by dragging, keeping its view over a rectangular content area.
 * UpdateInteraction shifts the camera by the pointer's movement projected on the ground plane y=0,
 * softly clamped to the rect from GetWorldRect, and records a fling velocity. Release keeps that
 * velocity, while cancel snaps back to where the drag began. When idle, Update lets the velocity
 * carry and decay the camera and eases it back inside the rect.
 */
using System.Linq;
using UnityEngine;

public abstract class CameraDraggable : MonoBehaviour
{
	public abstract void UpdateInteraction(Performance performance);
	public abstract void CancelInteraction(Performance performance);
	public abstract void EndInteraction(Performance performance);
}

public class WorldDrag : CameraDraggable
{
	public Camera Camera;
	/// <summary>
	/// Given in the parent's local XZ space, as the gizmo drawing shows.
	/// </summary>
	public Rect ContentArea = new Rect(0, 0, 10, 10);
	public float ContentHeight = 0.5f;

	/// <summary>
	/// Zero marks no active drag, so a drag starting exactly at the XZ origin looks idle.
	/// </summary>
	private Vector2 startPos;
	private Vector2 velocity;

	private float dragActiveTime;

	/// <summary>
	/// Viewport points at the middle of each of the four screen edges.
	/// </summary>
	static Vector2[] _vdirs = new Vector2[] {
			new Vector2(0, 0.5f),
			new Vector2(0.5f, 0),
			new Vector2(1f, 0.5f),
			new Vector2(0.5f, 1)
		};

	public bool DragActive
	{
		get { return startPos != Vector2.zero; }
	}
	public float TimeSinceDrag
	{
		get { return Time.time - dragActiveTime; }
	}

	public override void UpdateInteraction(Performance performance)
	{
		var mcam = UnityEngine.Camera.main;
		if (mcam == null)
			return;

		var oldmpos = mcam.ScreenPointToRay(performance.OldPosition);
		var worldPosOld = RayExt.ProjectTo(oldmpos, Vector3.up, 0f);
		var newmpos = mcam.ScreenPointToRay(performance.CurrentPosition);
		var worldPosNew = RayExt.ProjectTo(newmpos, Vector3.up, 0f);

		dragActiveTime = Time.time;

		if (!DragActive)
		{
			startPos = Camera.transform.position.XZ();
		}

		var delta = (worldPosNew - worldPosOld).XZ();

		var pos = Camera.transform.position.XZ();
		var restrict = GetWorldRect(pos);
		pos = Mathf2.SoftClamp(pos, -delta, restrict, 3f);

		// A faster sample replaces the velocity at once; a slower one blends 70% toward it.
		// Previous 10 and current 4 give 5.8.
		var currvel = -delta / Time.deltaTime;
		if (currvel.sqrMagnitude > velocity.sqrMagnitude)
			velocity = currvel;
		else
			velocity = Vector2.Lerp(velocity, currvel, 0.7f);


		Camera.transform.position = pos.Y(Camera.transform.position.y);
	}

	public override void CancelInteraction(Performance performance)
	{
		if (DragActive)
		{
			// Cancel undoes the whole drag by restoring the starting position.
			Camera.transform.position = startPos.Y(Camera.transform.position.y);
			startPos = Vector2.zero;
			dragActiveTime = Time.time;
		}
	}

	public override void EndInteraction(Performance performance)
	{
		if (DragActive)
		{
			startPos = Vector2.zero;
			dragActiveTime = Time.time;
		}
	}

	public void Update()
	{
		// if not actively dragging...
		if (!DragActive)
		{
			if (!Camera.isActiveAndEnabled)
				return;
			var cpos = Camera.transform.position.XZ();
			var cdependent = GetWorldRect(cpos);
			var inside = new Vector2(
				Mathf.Clamp(cpos.x, cdependent.xMin, cdependent.xMax),
				Mathf.Clamp(cpos.y, cdependent.yMin, cdependent.yMax));

			// The fling drifts the camera, velocity decays toward zero, and the position eases
			// toward the nearest point inside the allowed rect.
			cpos = Mathf2.SoftClamp(cpos, velocity * Time.deltaTime, cdependent, 2f);

			velocity = Easing.PowerEase(velocity, Vector2.zero, 5f, Time.deltaTime * 4);
			var npos = Easing.PowerEase(cpos, inside, 3f, Time.deltaTime * 5);
			Camera.transform.position = npos.Y(Camera.transform.position.y);
		}
	}

	// returns a 2D world space rect that this camera is allowed
	// to move within.
	Rect GetWorldRect(Vector2 relativeTo)
	{
		// Finds the XZ extents of the visible edge midpoints at ContentHeight, relative to the
		// camera. The allowed offsets are the content bounds minus those extents: content x 0..10
		// with view -3..+3 allows 3..7. When the view is wider than the content, say -6..+6 giving
		// 6 and 4, both collapse to the midpoint 5, centering the camera.
		float minx = float.MaxValue, miny = float.MaxValue;
		float maxx = float.MinValue, maxy = float.MinValue;

		var parent = transform.parent;

		for (int i = 0; i < _vdirs.Length; i++)
		{
			var pos = Mathf2.ProjectToY(Camera.ViewportPointToRay(_vdirs[i]), ContentHeight).XZ();
			pos -= relativeTo;
			if (parent != null)
				pos = parent.InverseTransformPoint(pos.Y(0)).XZ();
			minx = Mathf.Min(minx, pos.x);
			miny = Mathf.Min(miny, pos.y);
			maxx = Mathf.Max(maxx, pos.x);
			maxy = Mathf.Max(maxy, pos.y);
		}

		var rect = ContentArea;
		minx = rect.xMin - minx;
		maxx = rect.xMax - maxx;

		miny = rect.yMin - miny;
		maxy = rect.yMax - maxy;

		if (minx > maxx) minx = maxx = (minx + maxx) / 2;
		if (miny > maxy) miny = maxy = (miny + maxy) / 2;

		return Rect.MinMaxRect(minx, miny, maxx, maxy);
	}

	/// <summary>
	/// Point where the line reaches height yConst. Origin y 10 with direction y -1 steps 10
	/// directions to reach 0.
	/// </summary>
	Vector3 ProjectToY(Vector3 origin, Vector3 direction, float yConst)
	{
		return origin + direction * (yConst - origin.y) / direction.y;
	}

	Vector3 ProjectToY(Ray ray, float yConst)
	{
		return ProjectToY(ray.origin, ray.direction, yConst);
	}

	public void OnDrawGizmosSelected()
	{
		// draw the content area in the parent's space
		var mat = transform.parent != null ? transform.parent.localToWorldMatrix : Matrix4x4.identity;
		// Draws the content area flat, in the parent's space.
		using (var m = new GizmosExt.GizmosMatrix(mat))
			Gizmos.DrawWireCube(ContentArea.center.Y(0f), ContentArea.size.Y(0.2f));
	}

}
