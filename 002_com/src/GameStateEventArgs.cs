/*
 * Event arguments that carry a requested next game or gameplay state and a delay before switching;
 * the gameplay variant can instead carry only the previous state.
 */
using System;

using com.fenbenix.td.core;

/// <summary> 
/// Used to pass game state info along with event.
/// </summary>
public class GameStateEventArgs : EventArgs
{
	public GameStates nextState;

	public float delayToNextState;

	public GameStateEventArgs(GameStates next, float delay) 
	{
        nextState = next;
        delayToNextState = delay;
	}
};

public class GamePlayStateEventArgs : EventArgs
{
	public GamePlayStates nextState;
	public GamePlayStates prevState;
	
	public float delayToNextState;
	
	/// <summary>
	/// prevState keeps its enum default here.
	/// </summary>
	public GamePlayStateEventArgs(GamePlayStates next, float delay) 
	{
        nextState = next;
        delayToNextState = delay;
	}
	
	/// <summary>
	/// Only prevState is set; nextState keeps its default and the delay stays 0.
	/// </summary>
	public GamePlayStateEventArgs(GamePlayStates prev) 
	{
        prevState = prev;
	}
}
