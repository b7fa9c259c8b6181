// Stand-in for the Unity community curve helpers QuadBez and CRSpline (free scripts the game imported): the curve math; gizmo drawing does nothing here.
using UnityEngine;

/// <summary>Quadratic Bezier curve from st to en, pulled toward ctrl; t runs 0..1.</summary>
public class QuadBez
{
	public Vector3 st, en, ctrl;

	public QuadBez(Vector3 st, Vector3 en, Vector3 ctrl)
	{
		this.st = st;
		this.en = en;
		this.ctrl = ctrl;
	}

	public Vector3 Interp(float t)
	{
		float d = 1f - t;
		return d * d * st + 2f * d * t * ctrl + t * t * en;
	}

	public Vector3 Velocity(float t)
	{
		return (2f * st - 4f * ctrl + 2f * en) * t + 2f * ctrl - 2f * st;
	}

	/// No rendering here.
	public void GizmoDraw() { GizmoDraw(1f); }
	public void GizmoDraw(float t) { }
}

/// <summary>
/// Catmull-Rom spline through pts[1] .. pts[n-2]; the first and last points only shape the ends.
/// t runs 0..1 over the whole curve; values past either end extrapolate the end section.
/// </summary>
public class CRSpline
{
	public Vector3[] pts;

	public CRSpline(params Vector3[] pts)
	{
		this.pts = new Vector3[pts.Length];
		System.Array.Copy(pts, this.pts, pts.Length);
	}

	public Vector3 Interp(float t)
	{
		int numSections = pts.Length - 3;
		int currPt = Mathf.Max(0, Mathf.Min(Mathf.FloorToInt(t * numSections), numSections - 1));
		float u = t * numSections - currPt;
		Vector3 a = pts[currPt], b = pts[currPt + 1], c = pts[currPt + 2], d = pts[currPt + 3];
		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
	}

	public Vector3 Velocity(float t)
	{
		int numSections = pts.Length - 3;
		int currPt = Mathf.Max(0, Mathf.Min(Mathf.FloorToInt(t * numSections), numSections - 1));
		float u = t * numSections - currPt;
		Vector3 a = pts[currPt], b = pts[currPt + 1], c = pts[currPt + 2], d = pts[currPt + 3];
		return 1.5f * (-a + 3f * b - 3f * c + d) * (u * u) + (2f * a - 5f * b + 4f * c - d) * u + 0.5f * c - 0.5f * a;
	}

	/// No rendering here.
	public void GizmoDraw(float t) { }
}
