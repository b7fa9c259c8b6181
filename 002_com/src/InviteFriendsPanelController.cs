/*
 * Declares the state of an invite-friends panel mediator: the item prefab and the grid that hold
 * candidate rows, paging and invite buttons, a status label, and arrays of item controllers,
 * players and results.
 */
using UnityEngine;
using System.Collections;
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;
using com.fenbenix.td.model;

public class InviteFriendsPanelController : Mediator {

    private UISlicedSprite tint;
	public EventHandler<ResultEventArgs> ReturnResultDelegate;
	
    public GameObject InviteFriendItemPrefab;
    public GameObject GridGO;

    public UIButtonController rightBtn;
    public UIButtonController leftBtn;
    public UIButton InviteBtn;
    public UILabel statusLabel;

    private GameStates _stateBeforeSettings;

    private UIButtonMessage _bgButton;

    InviteFriendItemController[] inviteFrItContrList;
    Player[] players;
    private ArrayList resultArray;

    


}
