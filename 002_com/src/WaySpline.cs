/*
 * Computes points spaced a fixed distance apart along a CRSpline through the local positions of
 * this object's children, taken in name order. In the editor, OnDrawGizmos draws the children in
 * cyan and the points in red. GetDots returns the points, and RandomLevelController also calls the
 * static FindSplineDots to lay its path.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class WaySpline : MonoBehaviour {
    public LevelPointPlace levelPointPlace;
    public float delta = 5.0f;

    void OnDrawGizmos() {
        Transform trans = transform;
        // Sphere sizes scale with the object's x scale.
        float lossyScale = trans.lossyScale.x;
        Vector3[] childrenPositions;
 
        try {
            childrenPositions = FindChildrenPosOrder();
            Gizmos.color = Color.cyan;
            foreach(Vector3 pos in childrenPositions) {
                Gizmos.DrawSphere(trans.TransformPoint(pos), 8 * lossyScale);
            }
        } catch {
            // Any failure while ordering the children skips all drawing; failures in the second
            // block are ignored.
            return;
        }

        try {
            Vector3[] splineDots = FindSplineDots(childrenPositions, delta);
            Gizmos.color = Color.red;
            foreach(Vector3 dot in splineDots) {
                Gizmos.DrawSphere(trans.TransformPoint(dot), 5 * lossyScale);
            }
        } catch {
        }
    }

    public static Vector3[] FindSplineDots(Vector3[] childrenPositions, float delta) {
        float d = 0;
        // Spacing below 1 is raised to 1.
        if (delta <= 1) {
            delta = 1;
        }
        List<Vector3> _dots = new List<Vector3>();
        // Fewer than two positions give an empty array.
        if (childrenPositions.Length > 1) {
            // The control list repeats the first and last positions at both ends.
            Vector3[] childrenP = new Vector3[childrenPositions.Length + 2];
            childrenP[0] = childrenPositions[0];
            for(int i = 0; i < childrenPositions.Length; i++) {
                childrenP[i + 1] = childrenPositions[i];
            }
            childrenP[childrenP.Length - 1] = childrenPositions[childrenPositions.Length - 1];
            CRSpline spline = new CRSpline(childrenP);
            
			// The value -1 marks the first pass, which adds the point at t = 0.
			float currentT = -1;
			float prevT = -1;
			float currentDelta = 0.05f;
			Vector3 P2 = Vector3.one;
			Vector3 P1 = Vector3.one;
			
			
			while(true) {
				if(currentT < 0) {
					currentT = 0;
					P1 = spline.Interp(currentT);
					P2 = P1;
					_dots.Add(P2);
					continue;
				}
				// Stops once the last dot is within delta of the final position; that position
				// itself is not added.
				if (Mathf.Abs(Vector3.Distance(P2, childrenP[childrenP.Length - 1])) > delta) {
					P1 = P2;
					prevT = currentT;
					currentT  = currentT + currentDelta;
					
					bool check = true;
					P2 = spline.Interp(currentT);
					d = Mathf.Abs(Vector3.Distance(P1, P2));
					// Searches t until the chord from the previous dot is within 1% of delta.
					// Overshooting moves back and undershooting moves forward, and each change of
					// direction halves the step. With delta 5, any distance from 4.95 to 5.05 is
					// accepted.
					while(Mathf.Abs((delta - d) / delta) > 0.01f) {
						if(delta < d) {
							if(check) {
								currentDelta /= 2;	
							}
							check = false;
							
							currentT -= currentDelta;
						} else if(delta > d) {
							if(!check) {
								currentDelta /= 2;	
							}
							check = true;
							
							currentT += currentDelta;
						}
						P2 = spline.Interp(currentT);
						d = Mathf.Abs(Vector3.Distance(P1, P2));
					}
					// The step that worked becomes the first guess for the next dot.
					currentDelta = currentT - prevT;
					_dots.Add(P2);
				} else {
					break;
				}
			}
        }
        return _dots.ToArray();
    }

    private Vector3[] FindChildrenPosOrder() {
        List<Transform> childrenTrans = new List<Transform>();
        Gizmos.color = Color.cyan;
        foreach (Transform tr in transform) {
            childrenTrans.Add(tr);
        }
        // Names sort as strings, so a child named 10 comes before one named 2.
        return childrenTrans.OrderBy(trans => trans.name).Select(t => t.localPosition).ToArray(); ;
    }

    public Vector3[] GetDots() {
        Vector3[] childrenPositions = FindChildrenPosOrder();
        return FindSplineDots(childrenPositions, delta);
    }
}
