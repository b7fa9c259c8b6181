/*
 * Removes its game object after a delay, or at once when the game is won or lost. It releases the
 * object to its pool when a GameEntity or GameObjectReusable component is found, and destroys it
 * otherwise. InitWithGameManager subscribes to state changes and finds that component, Run starts
 * the timer that Update advances, and Stop and OnDestroy unsubscribe.
 */
using UnityEngine;

using com.fenbenix.td.core;
using com.fenbenix.td.utils.pool;


public class AutoDestroyer : MonoBehaviour {
	
	private float	_delay;
	
	public float 		SetDelay { set { _delay = value; } }
	
	private IReusable   _reusableObject;
	/// <summary>
	/// A negative value means the timer is not running; Run sets it to 0 and a release sets it back
	/// to -1.
	/// </summary>
	private float		_destroyTimer = -1;
	
	public void InitWithGameManager()
	{
		GameManager.Instance.onStateChanged += GameStateHasChanged;
		
		_reusableObject = gameObject.GetComponent< GameEntity >( );
		if( _reusableObject == null )
		{
		    _reusableObject = gameObject.GetComponent< GameObjectReusable >( );
		}
	}
	
	
	private void GameStateHasChanged( object state, System.EventArgs e )
	{
		if ( (GameStates)state == GameStates.Lose || (GameStates)state == GameStates.Win )
		{
			if (_reusableObject != null)
			{
				_reusableObject.Release();
			}
			else
			{
				Debug.Log("Destroy " + gameObject);
				
				Destroy(gameObject);
			}
		}
	}
	
	private void OnDestroy()
	{
		if (GameManager.Exists)
		{
			GameManager.Instance.onStateChanged -= GameStateHasChanged;
		}
	}
	
	/// <summary>
	/// While a GameManager exists, time counts only in Play, so with a delay of 2 a pause part-way
	/// adds nothing until play resumes.
	/// </summary>
	private void Update()
	{
		// not run
		if( _destroyTimer < 0 ) return;
		
		// timer run
		if( GameManager.Exists ) 
		{
			// Don't update timer not on Play
			if (GameManager.Instance.currentGameState == GameStates.Play)
			{
				_destroyTimer += Time.deltaTime;
			}
		}
		else
		{
			_destroyTimer += Time.deltaTime;
		}
		
		if( _destroyTimer >= _delay )
		{
			if (_reusableObject != null)
			{
				_reusableObject.Release();
				
				_destroyTimer = -1;
			}
			else
			{
				Debug.Log("Destroy " + gameObject);
				
				Destroy(gameObject);
			}
		}
	}
	
	public void Run()
	{
		_destroyTimer = 0;
	}
	
	
	public void Stop()
	{
		_destroyTimer = -1;
		
		if ( GameManager.Exists ) 
		{
			GameManager.Instance.onStateChanged -= GameStateHasChanged;
		}
	}
	
	public void OnOwnerDeactivated( object sender, System.EventArgs e )
	{
		((GameEntity)sender).onDeactivated -= OnOwnerDeactivated;
		
		if (_reusableObject != null)
		{
			_reusableObject.Release();
		}
	}
}
