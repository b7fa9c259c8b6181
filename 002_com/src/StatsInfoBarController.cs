/*
 * Shows the stat differences between an original card and a result card in one label; Hide,
 * TweensFinished and BgClickHandler all end in Destroy, which removes the whole GameObject.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.render;
using UnityEngine;

public class StatsInfoBarController : MonoBehaviour
{
	public UILabel statsLabel;
	public TweenAlpha labelAlphaTweener;
	public TweenAlpha bgAlphaTweener;
	
	public void ShowDifferenceStats(Card originalCard, Card resultCard)
	{
		string statsString = ForgeHelper.GetDifferenceStatsString(originalCard, resultCard);
		// An empty difference string removes the bar.
		if (statsString.Length == 0)
		{
			Destroy();
		}
		statsLabel.text = statsString;
	}
	
	void TweensFinished(object sender)
	{
		Destroy();
	}
	
	void BgClickHandler(object sender)
	{
		Hide();
	}
	
	public void Hide()
	{
		Destroy();
	}

    public void Destroy()
    {
        Destroy(gameObject);
    }
}
