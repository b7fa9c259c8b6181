/*
 * Drifts a cloud across the map with parallax: each frame x grows by speed, and the map panel's
 * position, scaled by paralax, is added. Past x 1500 the cloud wraps to -1600 with a new random
 * height, parallax and scale.
 */
using UnityEngine;

public class MapCloudController : MonoBehaviour {

    public UIPanel mapPanel;

	
    float speed = 10f;
    float posY = 100f;
    float paralax = 1f;

    private Vector3 realScale;
    private Vector3 pos;
	
	void Start () 
    {
        gameObject.transform.localPosition = pos = new Vector3(Random.Range(-1500f ,1500f), posY,0f);
        // The original scale is kept here, so each init scales from it and sizes do not compound.
        realScale = gameObject.transform.localScale;
        init();
	}
	
	
	void LateUpdate () 
    {
        if(pos.x > 1500f)
        {
            gameObject.transform.localPosition = pos = new Vector3(-1600f, posY, 0f);
            init();
        }

        pos.x += speed;

        Vector3 panelPos = mapPanel.transform.localPosition;
        panelPos.x *= paralax;
        panelPos.y *= paralax;
        panelPos.x += pos.x;
        panelPos.y += posY;
        gameObject.transform.localPosition = panelPos;
	}

    private void init()
    {
        // Picks y from -600 to 599 (the integer Range excludes its max), parallax from 1 to 1.5,
        // speed at half the parallax, and a scale of 3 to 4.5 times the original.
        posY = Random.Range(-600, 600);
        paralax = Random.Range(1.0f, 1.5f);
        speed = paralax / 2;
        gameObject.transform.localScale = new Vector3(realScale.x * paralax * 3, realScale.y * paralax * 3, 1);
    }
}
