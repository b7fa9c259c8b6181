using UnityEngine;

public class BuildPlaceholderMediator : Mediator
{
  /// <summary>
  /// Родительская сущность для платформы и табло отображения ее расхода энергии.
  /// </summary>
  private GameEntity _area; //platform

  private Transform _enabledPrefab;
  private Transform _disabledPrefab;

  public GameEntity Area
  {
    get
    {
      return _area;
    }
  }

  public override void Awake()
  {
    base.Awake();

    // Both children must exist under this object; Enable and isEnabled read them with no null
    // checks.
    _enabledPrefab = SearchForGameObject( info.transform, "grid_enabled" );
    _disabledPrefab = SearchForGameObject( info.transform, "grid_disabled" );
  }

  /// <summary>
  /// Включает/выключает рендер сущности.
  /// Вынужден делать так, такие сущюности не видят обычные хелперы мои.
  /// </summary>
  /// <param name="enable">состояние.</param>
  public void Enable( bool enable )
  {
    // Both branches make the same call, so the enabled child always follows the flag and the
    // disabled child always takes the opposite.
    if ( enable && !_enabledPrefab.gameObject.active )
      _enabledPrefab.gameObject.SetActiveRecursively( enable );
    else
      _enabledPrefab.gameObject.SetActiveRecursively( enable );

    if ( !enable && _disabledPrefab.gameObject.active )
      _disabledPrefab.gameObject.SetActiveRecursively( !enable );
    else
      _disabledPrefab.gameObject.SetActiveRecursively( !enable );
  }

  /// <summary>
  /// Возвращает состояние сущности.
  /// </summary>
  public bool isEnabled
  {
    get
    {
      return _enabledPrefab.gameObject.active;
    }
  }

  /// <summary>
  /// Показывает\скрывает платформу и содержимое. 
  /// </summary>
  /// <param name="enable">True, если показать.</param>	
  public void Show( bool enable )
  {
    // HideAll gets the same flag as ShowArea.
    HideAll( enable );
    ShowArea( enable );
  }

  /// <summary>
  /// Метод создает и прикрепляет платформу для табло.
  /// </summary>
  public void CreateArea()
  {

    // The area is created at the origin and then attached at zero local offset; calling this again
    // replaces the reference without removing the old one.
    _area = ( ( GameObject )Instantiate( Library.instance.GetFXByName( "placeholder_fx" ), Vector3.zero, Quaternion.identity ) ).GetComponent<GameEntity>();
    if ( null != _area )
    {
      _area.info.transform.parent = info.transform;
      _area.info.transform.localPosition = Vector3.zero;
    }
  }

  /// <summary>
  /// Метод скалирует размеры платформы.
  /// </summary>
  /// <param name="scale">Скаляр.</param>
  public void ScaleArea( float scale )
  {
    // Only X and Z are scaled, so the platform keeps its height.
    if ( null != _area )
      _area.info.transform.localScale = new Vector3( scale, 1, scale );
  }

  /// <summary>
  /// Метод показывает\скрывает платформу.
  /// </summary>
  /// <param name="enable">True, если показать.</param>
  public void ShowArea( bool enable )
  {
    if ( null != _area )
      _area.info.renderer.enabled = enable;
  }
}
