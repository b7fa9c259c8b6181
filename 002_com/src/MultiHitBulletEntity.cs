/*
 * Piercing bullet fired by a LinearShooter. After its first registered hit it keeps flying along
 * translateVector, and each qualifying enemy it touches through trigger collisions receives a hit.
 * It deactivates when it has travelled more than bulletFlyDistance from the shooter, or when it
 * reaches bulletHitsAmount hits.
 */
using UnityEngine;

public class MultiHitBulletEntity : BaseBulletEntity
{
    protected float _flyDistance;
    protected float _hitsAmount;
    protected int _hits;
	public Vector3 translateVector;
	public Vector3 startPosition;
	public Vector3 NormalizedTranslateVector { get { return translateVector.normalized; } }
	public float firstHitMagnitude;
	
	public bool Hitted
	{ get { return _isHitted; } }
	
	public override void Update()
	{
		base.Update();
		
		if(!isActive)
			return;
		
		if(shootAlgorithmDelegate != null)
			shootAlgorithmDelegate(this);
		
		if(_isHitted)
		{
		    Vector3 travelVector = info.transform.position - parentShooter.info.transform.position;

			// Squared lengths are compared, so no square root is needed.
			if (travelVector.sqrMagnitude > _flyDistance*_flyDistance)
				Deactivate();
		}
	}

    public override void OnShooted()
    {
		base.OnShooted();
	
        _isHitted = false;
        _hits = 0;
        lastMagnitudeToTarget = int.MaxValue;

	    startPosition = parentShooter.transform.position;
	    // parentShooter must be a LinearShooter, or these casts throw.
	    _flyDistance = ((LinearShooter)parentShooter).bulletFlyDistance;
	    _hitsAmount = ((LinearShooter)parentShooter).bulletHitsAmount;
    }

    public override void OnHitted()
    {
        if (!_isHitted)
        {
            // Computed once at the first hit as the horizontal offset from shooter to targetPoint
            // divided by time alive, giving a velocity per second. Offset (10, 4, 0) after 0.5 s
            // gives (20, 0, 0), with firstHitMagnitude = √116 ≈ 10.77.
            translateVector = targetPoint - parentShooter.info.transform.position;
            firstHitMagnitude = translateVector.magnitude;
            translateVector.x /= aliveTime;
            translateVector.z /= aliveTime;
            translateVector.y = 0.0f;
        }

        _isHitted = true;
        _hits++;
    }

    protected override void ApplyHit()
	{
		base.ApplyHit();

		// A limit of zero means unlimited hits.
		if (_hitsAmount > 0 && _hits >= _hitsAmount)
			Deactivate();
	}

    public override void OnTriggerEnter(Collider collider)
    {
        BaseEnemyEntity enemy = collider.transform.GetComponent<BaseEnemyEntity>();

        // Alive enemies of a type the shooter can hit are struck directly on contact, bypassing
        // hitDelay.
        if (null != enemy && enemy.isAlive && ((BaseShooter)parentShooter).AbleShootToEnemyType(enemy))
        {
            currentTarget = enemy;
            ApplyHit();
        }
    }
}
