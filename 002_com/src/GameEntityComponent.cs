/*
 * Base component that attaches to an IGameEntity owner under a name. Register optionally
 * instantiates a prefab and parents it under a container or the owner, stores owner and name, then
 * calls onAdd. Unregister calls onRemove and clears them, and Reset calls onReset. Subclasses
 * place their setup and teardown in these three hooks.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.entities;

public class GameEntityComponent : Mediator, IGameEntityComponent
{
	public UnityEngine.GameObject componentPrefab;
	public UnityEngine.GameObject prefabContainer;
	public bool updateOnPauseState;
	public bool stayAlone;

	protected UnityEngine.GameObject _componentGameObject;
	private bool _isRegistered;
	private IGameEntity _owner;
	private string _name;

	#region IGameEntityComponent realisation
	
	public virtual void AwakeComponent(){}
	public virtual void UpdateComponent(){}
	public virtual void LateUpdateComponent(){}
	
	/// <summary>
	/// Register the agregated instance in owner with unique name
	/// </summary>
	/// <param name="owner"></param>
	/// <param name="name"></param>
	public void Register(IGameEntity owner, string name)
	{
		// Repeated registration is ignored. The prefab is instantiated only while no instance
		// exists, so registering again after Unregister reuses the earlier object.
		if (IsRegistered)
			return;
		
		if (null != componentPrefab && null == _componentGameObject)
		{				
			_componentGameObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(
                componentPrefab, 
                UnityEngine.Vector3.zero, 
                UnityEngine.Quaternion.identity);
			
			if (null != prefabContainer)
			{
				_componentGameObject.transform.parent = prefabContainer.transform;
			}			
			else
			{
				_componentGameObject.transform.parent = owner.info.transform;
			}
			
			_componentGameObject.transform.localPosition = UnityEngine.Vector3.zero;
		}
		
		_name = name;
		_owner = owner;
		// onAdd runs after Owner and Name are set but before IsRegistered turns true.
		onAdd();
		_isRegistered = true;
	}

	/// <summary>
	/// Unregister the agregated instance from owner
	/// </summary>
	public void Unregister()
	{
		// Unregistering twice throws. The flag is cleared before onRemove, while Owner is still
		// available inside it.
		if (!IsRegistered)
			throw new System.InvalidOperationException("Trying to unregister an unregistered component!");

		_isRegistered = false;
		onRemove();
		_owner = null;
		_name = null;
	}
	
	/// <summary>
	/// Resets the agregated component
	/// </summary>
    public void Reset()
    {
        onReset();
    }	

    protected virtual void onAdd()
    {

    }

    protected virtual void onRemove()
    {

    }

    protected virtual void onReset()
    {

    }
	
	#endregion
	
	#region IGameEntityComponent properties
	
	public IGameEntity Owner
	{
		get { return _owner; }
		set { _owner = value; }
	}

	public string Name
	{
		get { return _name; }
		set { _name = value; }
	}
	
	public bool IsRegistered
	{
		get { return _isRegistered; }
		set { _isRegistered = value; }
	}
	
	public UnityEngine.GameObject componentGameObject
	{
		get { return _componentGameObject; }
	}
	#endregion
	
}
