/*
 * Moves along a straight line like TweenPosition but rounds each axis to whole units.
 */
using UnityEngine;

public class TweenPositionDiscretely : TweenPosition
{
	protected override void OnUpdate( float factor, bool isFinished )
	{
		Vector3 newPosition = from * (1 - factor) + to * factor;
		// Mathf.Round rounds halves to even, so 2.5 becomes 2.
		cachedTransform.localPosition = new Vector3( Mathf.Round( newPosition.x ), Mathf.Round( newPosition.y ), Mathf.Round( newPosition.z ) );
	}
}
