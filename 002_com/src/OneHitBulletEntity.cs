/*
 * Single-target bullet that follows its shooter's algorithm until hit, then stays pinned to
 * targetPoint while the base Update waits out hitDelay. After ApplyHit it plays the "Bullet_hit"
 * emitter or particle system and deactivates when that finishes, or at once if it has neither.
 */
using UnityEngine;
using com.fenbenix.td.utils;

public class OneHitBulletEntity : BaseBulletEntity {
    public Vector3 startPosition;

	public override void Update ()
	{
	    base.Update();
		
		if(!isActive)
			return;
		
   		if(_isHitted)
        {
            info.transform.position = targetPoint;
        }
        else
        {
            if (shootAlgorithmDelegate != null)
                shootAlgorithmDelegate(this);
        }
    }

    public override void OnShooted()
    {
        base.OnShooted();

        _isHitted = false;
        lastMagnitudeToTarget = int.MaxValue;

        startPosition = parentShooter.transform.position;
    }

	protected override void ApplyHit()
	{
        base.ApplyHit();

		if(particlesController != null && particlesController.GetEmitter("Bullet_hit") != null)
        {
            ShowBulletHitAnimation();
        }
		else if (null != _particleSystemComponent && _particleSystemComponent.GetEmitter("Bullet_hit") != null)
        {
            // The effect plays only when the GameObject is active; otherwise the bullet stays as
            // it is.
            if (info.gameObject.active)
            {
                _particleSystemComponent.GetEmitter("Bullet_hit").Play();
                ShowBulletHitParticleSystem();
            }
        }
        else
        {
            Deactivate();
        }
	} 
}
