/*
 * Shows a health bar made of a green quad over a black one, taken from the component's prefab
 * instance and hidden a set time after each change. InitializeMeshes captures the green bar's
 * full-health scale, position and width. UpdateHealthWithPercent shrinks and shifts the bar from
 * those values and shows both quads. Update hides them once secondsToShow has passed, counting
 * time in the Play state or whenever updateOnPauseState is set.
 */
using UnityEngine;

public class HealthBarComponent : GameEntityComponent, com.fenbenix.td.core.IGameEntityComponent
{
	#region Support members;
	private float 				_showTimer;
	private ConsoleManager 		_consoleManager;
	#endregion

	private GameObject			_greenBar;
	private GameObject			_blackBar;
	private Vector3				defaultScale;
	private Vector3 			defaultPosition;
	
	private float 				defaultSize;

	#region Controlling members

	public float 				secondsToShow;
	#endregion
	
	#region IUnitComponent realisation
	
	public Vector3 WorldPosition
	{
		get { return _greenBar.transform.position; }
	}

     public override void Awake()
     {
         base.Awake();

         var consoleManagerGo = GameObject.Find("Console");
         if (consoleManagerGo)
         {
             _consoleManager = consoleManagerGo.GetComponent<ConsoleManager>();
         }
     }
	
    protected override void onAdd() 
    {
		base.onAdd();
		if (componentGameObject) 
		{
            InitializeMeshes();
		}
    }
    
    public override void Update() 
    {
		base.Update();
		
		if ( GameManager.Instance.currentGameState == com.fenbenix.td.core.GameStates.Play || updateOnPauseState)
		{
			// The timer resets only in Show(true), so the bar stays visible for secondsToShow
			// after the last change.
			_showTimer += Time.deltaTime;
			if (_showTimer >= secondsToShow) 
			{
				Show(false);
			}
		}
    }
	
    public void Show(bool show)
	{
		if (show) 
			_showTimer = 0.0f;
		_greenBar.renderer.enabled = show;
		_blackBar.renderer.enabled = show;		
    }
	
    /// <summary>
    /// Percent is out of 100. With defaultScale.x 1, defaultSize 2 and defaultPosition.x 0, a value
    /// of 50 gives scale 0.5 and x = 0 - 1 + 0.5 + 0.6 = 0.1. Zero or negative percent returns
    /// early and keeps the last width. An unchanged width neither moves nor re-shows the bar. With
    /// the console's free camera on, the bar is resized but stays hidden.
    /// </summary>
    public void UpdateHealthWithPercent(float percent)
	{
        if (percent <= 0)
        {
            return;
        }

        float scaleX = (defaultScale.x * (percent * 0.01f));
        float scaleY = (defaultScale.y); // assuming that we need to do "percent" thing with both of them
						
        float positionX = defaultPosition.x - defaultSize * 0.5f + defaultSize * 0.5f * (percent * 0.01f) + 0.6f;
        float positionY = defaultPosition.y;
				
		if (_greenBar.transform.localScale.x == scaleX)
		{
			return;
		}
				
		_greenBar.transform.localPosition = new Vector3(positionX, 0, defaultPosition.z);
        _greenBar.transform.localScale = new Vector3(scaleX, scaleY, defaultScale.z);
		
		if (_consoleManager != null && _consoleManager.freecamera) return;
		
        Show(true);
    }
	
	public override void Activate()
	{
		base.Activate();
		
		_greenBar.transform.localScale = defaultScale;
		_greenBar.transform.localPosition = defaultPosition;
		
		Show(false);
	}
	
	public override void Deactivate()
	{
		Show(false);
	}
	
    #endregion
    	
    #region Private members
	
   	protected void InitializeMeshes()
	{
        _greenBar = componentGameObject.transform.FindChild("GreenBar").gameObject;
        if (_greenBar)
		{
			MeshFilter meshFilter = (MeshFilter) _greenBar.transform.GetComponent(typeof(MeshFilter));
            meshFilter.mesh = BillboardObject.CreateQuadScaled(2, 2);
        }
		
        _blackBar = componentGameObject.transform.FindChild("BlackBar").gameObject;
        if (_blackBar)
		{
			MeshFilter meshFilter = (MeshFilter) _blackBar.transform.GetComponent(typeof(MeshFilter));
            meshFilter.mesh = BillboardObject.CreateQuadScaled(2, 2);
        }

		
        // defaultScale is taken before the optional lift, and defaultPosition and defaultSize
        // after it. defaultSize comes from world-space renderer bounds, while the positions are
        // local.
        defaultScale = _greenBar.transform.localScale;
        if (null == prefabContainer) /* в случае наличия контейнера пропускаем трансформацию */
            /* т.е. в случае контейнера делаем хелс бар ребенком контейнера */
            /* контейнер в свою очередь а) подгоняем под астралов, б) делаем ребенком сущности */
            componentGameObject.transform.Translate(0, Owner.info.bounds.extents.y, 0);
		
        defaultPosition = _greenBar.transform.localPosition;
        defaultSize = _greenBar.renderer.bounds.size.x;
	}
	
    #endregion
}
