/*
 * Marks a level's spot on the map. At runtime it builds the LevelPointControl from
 * levelPointPrefab on first need, parents it here and gives it path dots made from
 * wayDotsPositions. In the editor it draws gizmos for the marker's collider, its Place child and
 * any random-level slots. Random-level slots are the children of a first child named
 * "RandomContainer", which both GetRandomPoints and the selected gizmo read.
 */
using UnityEngine;

public class LevelPointPlace : MonoBehaviour {
    public string levelKey;

    public GameObject levelPointPrefab;

    public GameObject dotPrefab;

    public GameObject randomContainer;

    public LevelSelectMap map;

    public Vector3[] wayDotsPositions;

    private LevelPointControl _point;

    /// <summary>
    /// Draws the prefab's collider box scaled by this object's lossy scale, or a 40 by 60 box when
    /// no prefab is set, plus a small solid box at the prefab's Place child. Exceptions thrown
    /// while drawing are caught and ignored.
    /// </summary>
    void OnDrawGizmos() {
        try {
            if (map == null) {
                map = NGUITools.FindInParents<LevelSelectMap>(gameObject);
            }

            Vector3 position = transform.position;
            Vector3 scale = transform.lossyScale;                        
            Gizmos.color = Color.white;

            if (levelPointPrefab == null) {
                Gizmos.DrawWireCube(position, new Vector3(40 * scale.x, 60 * scale.y, 0));
            }
            else {
                BoxCollider boxCollider = levelPointPrefab.GetComponent<BoxCollider>();
                Vector3 center = boxCollider.center;
                center.x *= scale.x;
                center.y *= scale.y;
                center.z = 0;
                Gizmos.DrawWireCube(position + center, new Vector3(boxCollider.size.x * scale.x, boxCollider.size.y * scale.y, 0));

                Transform place = levelPointPrefab.transform.FindChild("Place");
                if (place != null) {
                    Gizmos.DrawCube(position + new Vector3(place.localPosition.x * scale.x, place.localPosition.y * scale.y, 0), new Vector3(20 * scale.x, 10 * scale.y, 0));
                }
            }
        }
        catch {
        }
    }

    void OnDrawGizmosSelected() {
        try {
            Vector3 position = transform.position;
            Vector3 scale = transform.lossyScale;

            // Only the x scale is used for both axes of the random-slot boxes. GetChild(0) throws
            // when there are no children, and the catch absorbs it.
            float multiplier = scale.x;

            //рисуем фрейм под случайные уровни
            Transform randomContainer = transform.GetChild(0);
            if (randomContainer != null && randomContainer.name == "RandomContainer") {
                BoxCollider boxCollider = levelPointPrefab.GetComponent<BoxCollider>();
                Vector3 size = new Vector3(boxCollider.size.x * multiplier, boxCollider.size.y * multiplier, 0);
                Vector3 center = boxCollider.center;
                center.x *= multiplier;
                center.y *= multiplier;
                center.z = 0;
                Gizmos.color = Color.blue;

                foreach (Transform child in randomContainer) {
                    Gizmos.DrawWireCube(child.position + center, size);
                }
            }
        }
        catch { }
    }

    void Awake() {
        if (_point == null) {
            CreateLevelPoint();
        }
    }

    /// <summary>
    /// Each random slot gets the key levelKey + "_" + child name, so level "L1" with a child "a"
    /// gives "L1_a". Returns an empty array when the first child is not named RandomContainer.
    /// </summary>
    public LevelSelectMap.RandomLevelPos[] GetRandomPoints() {
        System.Collections.Generic.List<LevelSelectMap.RandomLevelPos> points = new System.Collections.Generic.List<LevelSelectMap.RandomLevelPos>();
        Transform randomContainer = transform.GetChild(0);
        if (randomContainer != null && randomContainer.name == "RandomContainer") {
            foreach (Transform child in randomContainer) {
                points.Add(new LevelSelectMap.RandomLevelPos(levelKey + "_" + child.name, child));
            }
        }
        return points.ToArray();
    }

    /// <summary>
    /// Creates the marker on demand, so callers can reach it before Awake runs. It stays null when
    /// no prefab is set.
    /// </summary>
    public LevelPointControl GetLevelPoint() {
        if (_point == null) {
            CreateLevelPoint();
        }
        return _point;
    }

    /// <summary>
    /// Dots are assigned before map, and the Dots setter immediately updates dot visibility from
    /// the button.
    /// </summary>
    private void CreateLevelPoint() {
        if (levelPointPrefab != null) {
            _point = (Instantiate(levelPointPrefab) as GameObject).GetComponent<LevelPointControl>();
            _point.name = levelKey;
            _point.randomContainer = randomContainer;
            _point.transform.parent = transform;
            _point.transform.position = transform.position;
            _point.transform.localScale = Vector3.one;
            _point.levelKey = levelKey;
            _point.Dots = CreateWay();
            _point.map = map;
        }
    }

    /// <summary>
    /// Dots are parented to this place rather than to the marker, at the given positions with z
    /// forced to 0. Each dot's local scale is then set to the lossy scale it has after parenting.
    /// </summary>
    private UISprite[] CreateWay() {
        System.Collections.Generic.List<UISprite> points = new System.Collections.Generic.List<UISprite>();

        if (wayDotsPositions != null && wayDotsPositions.Length > 0) {
            UISprite dot;
            Vector3 position;
            foreach (Vector3 v in wayDotsPositions) {
                dot = (Instantiate(dotPrefab) as GameObject).GetComponent<UISprite>();
                dot.transform.parent = transform;

                position = v;
                position.z = 0;
                dot.transform.localPosition = position;
                dot.transform.localScale = dot.transform.lossyScale;

                points.Add(dot);
            }
        }

        return points.ToArray();
    }
}
