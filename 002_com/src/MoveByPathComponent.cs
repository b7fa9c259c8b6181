/*
 * Moves an owner entity along a waypoint path through an ordered list of checkpoint nodes and
 * applies tile modifiers when it reaches nodes. An InitPath overload stores the checkpoints, the
 * target checkpoint index and the start node, and asks the path manager for the first vector node
 * chain (leg) to the target. onReset then places and orients the owner. Each OnReachedTarget
 * advances the shared _currentNode, _currentVectorNode and _targetCheckpointIndex through
 * GetNextNode, handles the reached node's lives and prime modifiers, and finishes the walk once no
 * target transform is left. The look-ahead methods run the same stepping on local copies, so the
 * owner's own state is not changed.
 */
using System;
using com.fenbenix.td.ai;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.map;
using UnityEngine;

public class MoveByPathComponent : MoveComponent
{
    /// <summary>
    /// Walk state shared by InitPath, onReset, OnReachedTarget and GetNextNode. It holds the node
    /// reached or aimed at, the vector node chain of the current leg (null once no leg is left),
    /// the checkpoint list, and the index of the checkpoint the current leg leads to.
    /// </summary>
    private Node<MapWaypointEntity> _currentNode;
    private VectorNode<MapWaypointEntity> _currentVectorNode;
    private Node<MapWaypointEntity>[] _checkpointNodes;
    private int _targetCheckpointIndex;
    public bool checkTime;

    public Node<MapWaypointEntity> CurrentNode
    {
        get { return _currentNode; }
    }

    public VectorNode<MapWaypointEntity> CurrentVectorNode
    {
        get { return _currentVectorNode; }
    }

    public Node<MapWaypointEntity>[] CheckpointNodes
    {
        get { return _checkpointNodes; }
    }

    public int TargetCheckpointIndex
    {
        get { return _targetCheckpointIndex; }
    }

    public override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Converts ordered path segments into checkpoint nodes. orderedPathsIndex indexes
    /// orderedPaths, so a positive value is turned into a checkpoint index by finding the node of
    /// that segment's toTile among the checkpoints. With zero or one checkpoint it is forced to 0,
    /// and 0 passes through without a lookup.
    /// </summary>
    public void InitPath(PathSL[] orderedPaths, int orderedPathsIndex, Node<MapWaypointEntity> currentNode)
    {
        Node<MapWaypointEntity>[] checkpointNodes = MapManager.Instance.PathManager.OrderedPathsToCheckpoints(orderedPaths);
        if (checkpointNodes.Length <= 1)
        {
            orderedPathsIndex = 0;
        }
        else if (orderedPathsIndex > 0)
        {
            Node<MapWaypointEntity> currentCheckpoint = MapManager.Instance.PathManager.GetPathNodeByKey(orderedPaths[orderedPathsIndex].toTile);
            orderedPathsIndex = Array.IndexOf(checkpointNodes, currentCheckpoint);
        }

        InitPath(checkpointNodes, orderedPathsIndex, currentNode);
    }

    /// <summary>
    /// Puts the owner on one named tile with no checkpoints, so the core overload leaves it with no
    /// leg to walk.
    /// </summary>
    public void InitPath(string tileName)
    {
        InitPath(new Node<MapWaypointEntity>[0], 0, MapManager.Instance.PathManager.GetPathNodeByKey(tileName));
    }

    /// <summary>
    /// With no checkpoints the owner stays at the given node, and with one checkpoint it stands on
    /// that checkpoint; in both cases the leg is null. Two or more checkpoints give a leg from the
    /// start node toward the target checkpoint.
    /// </summary>
    public void InitPath(Node<MapWaypointEntity>[] checkpointNodes, int targetCheckpointIndex,
                         Node<MapWaypointEntity> currentNode)
    {
        _checkpointNodes = checkpointNodes;

        if (_checkpointNodes.Length == 0)
        {
            _currentNode = currentNode;
            _targetCheckpointIndex = 0;
            _currentVectorNode = null;
        }
        else if (_checkpointNodes.Length == 1)
        {
            _currentNode = _checkpointNodes[0];
            _targetCheckpointIndex = 0;
            _currentVectorNode = null;
        }
        else
        {
            // Without a start node the owner begins at the checkpoint before the target. For
            // example, 4 checkpoints and index 2 start at checkpoint 1 and walk toward 2. Index 0
            // becomes target 1 so that a previous checkpoint exists.
            if (currentNode == null)
            {
                if (targetCheckpointIndex == 0)
                {
                    _currentNode = _checkpointNodes[0];
                    _targetCheckpointIndex = 1;
                }
                else
                {
                    _targetCheckpointIndex = targetCheckpointIndex;
                    _currentNode = _checkpointNodes[_targetCheckpointIndex - 1];
                }
            }
            else
            {
                _currentNode = currentNode;
                _targetCheckpointIndex = targetCheckpointIndex;
            }


            // Only the leg to the target checkpoint is built here; GetNextNode chains the legs to
            // later checkpoints as they are reached.
            _currentVectorNode =
                MapManager.Instance.PathManager.GetVectorNode(_currentNode, _checkpointNodes[_targetCheckpointIndex]);
        }
    }

    protected override void onReset()
    {
        base.onReset();

        if (_currentNode != null)
        {
            GameObjectInfo currentNodeInfo = _currentNode.Value.info;
            if (calculateProximity)
            {
                // The proximity radius is the x half-extent of the node mesh times the node's x
                // scale; for example, extents.x 0.5 and scale 2 give 1.
                distanceProximity = currentNodeInfo.mesh.mesh.bounds.extents.x*currentNodeInfo.transform.localScale.x;
            }

            // A zero saved position makes the owner snap onto the node; the prime re-plan below
            // stores the position first so the owner stays where it is.
            if (_currentPosition == Vector3.zero)
            {
                Owner.info.transform.position = currentNodeInfo.transform.position;
            }
        }

        // With no leg to walk, the owner stays on its node, marks the node as occupied by itself
        // and counts as finished.
        if (_currentVectorNode == null && _currentNode != null)
        {
            _currentNode.Value.occupiedBy = Owner;
            _currentNode.Value.occupied = true;
            _hasReachedFinish = true;
        }

        _hasReachedTarget = false;

        // A leg whose first vector node has no successor is already at its checkpoint, so it is
        // advanced once before a target is picked.
        if (_currentVectorNode != null && _currentVectorNode.NextVector == null)
        {
            CalcNextVectorNode();
        }

        // Aims at the node of the next vector node and turns the owner to face it.
        if (_currentVectorNode != null && _currentVectorNode.NextVector != null)
        {
            TargetTransform = _currentVectorNode.NextVector.Node.Value.info.transform;
            Owner.info.transform.LookAt(targetVector3);
        }
    }

    protected override void OnReachedTarget()
    {
        base.OnReachedTarget();

        if (_currentVectorNode != null)
        {
            // Steps the walk state forward. When the path ends, the leg becomes null, and clearing
            // _targetTransform sends control into the finish block at the end of this method.
            CalcNextVectorNode();

            if (_currentVectorNode != null)
            {
                TargetTransform = _currentVectorNode.NextVector.Node.Value.info.transform;
                _hasReachedTarget = false;
            }
            else
            {
                _targetTransform = null;
            }
        }

        if (_currentNode != null)
        {
            ModifierComponent modComponent = _currentNode.Value.LookupComponentByType<ModifierComponent>();
            // Lives are only taken when an enemy reaches a node with a Lives field and has no leg
            // left, that is, at the end of its path.
            if (Owner is BaseEnemyEntity && modComponent.currentModifier.HasModifierField(ModifierFieldTypes.Lives)
                && _currentVectorNode == null)
            {
                // With a prime tile on the map, only enemies carrying prime cost lives. The cost
                // is a negated copy of the captured prime count, capped at the current lives.
                if (null != MapManager.Instance.map.primeTile)
                {
                    if (((BaseEnemyEntity) Owner).isCarryingPrime)
                    {
                        com.fenbenix.td.affecting.modifiers.Modifier tempModifier = modComponent.currentModifier.DeepCopy();
                        var lifeModifier = tempModifier.GetFieldByType(ModifierFieldTypes.Lives);
                        if (null != lifeModifier)
                        {
                            // For example, with 5 lives, 7 captured sets the copy's Lives to -5,
                            // while 2 captured sets it to -2.
                            if (((BaseEnemyEntity) Owner).CapturedPrimeCount >
                                GameManager.Instance.modifierComponent.currentModifier.fields[ModifierFieldTypes.Lives]
                                    .modValue)
                            {
                                // This assigns the negated current lives value, like the
                                // negated counts used elsewhere.
                                lifeModifier.modValue =
                                    -GameManager.Instance.modifierComponent.currentModifier.fields[ModifierFieldTypes.Lives
                                        ].modValue;
                            }
                            else
                            {
                                lifeModifier.modValue = -((BaseEnemyEntity) Owner).CapturedPrimeCount;
                            }
                        }
                        GameManager.Instance.modifierComponent.ApplyModifier(tempModifier, false);
                    }
                }
                else
                {
                    // Without a prime tile, the cost is a copy of the owner's modifier that keeps
                    // only its Lives field, capped the same way; for example, -8 against 5 lives
                    // becomes -5. An owner without that field applies the node's modifier instead.
                    com.fenbenix.td.affecting.modifiers.Modifier tempModifier =
                        ((BaseEnemyEntity) Owner).modifierComponent.currentModifier.
                            DeepCopyExcludeAllExceptOne(ModifierFieldTypes.Lives);
                    if (null != tempModifier && (tempModifier.HasModifierField(ModifierFieldTypes.Lives)))
                    {
                        if (tempModifier.HasModifierField(ModifierFieldTypes.Lives) &&
                            Mathf.Abs(tempModifier.GetFieldByType(ModifierFieldTypes.Lives).modValue) >
                            GameManager.Instance.modifierComponent.currentModifier.fields[ModifierFieldTypes.Lives].
                                modValue)
                        {
                            tempModifier.GetFieldByType(ModifierFieldTypes.Lives).modValue =
                                -GameManager.Instance.modifierComponent.currentModifier.fields[
                                    ModifierFieldTypes.Lives].modValue;
                        }

                        GameManager.Instance.modifierComponent.ApplyModifier(tempModifier, false);
                    }
                    else
                        GameManager.Instance.modifierComponent.ApplyModifier(modComponent.currentModifier, false);
                }

                // If lives remain after the cost, the enemy is passed to AddToKillList and can no
                // longer move.
                if (GameManager.Instance.modifierComponent.currentModifier.fields[ModifierFieldTypes.Lives].modValue >
                    0)
                {
                    ((BaseEnemyEntity) Owner).AddToKillList();
                    _isAbleToMove = false;
                }
            }

            // Runs when both the node and the owner have a Prime field. The owner's modifier first
            // gets the owner's modifier component as parent if it has none.
            if (modComponent.currentModifier.HasModifierField(ModifierFieldTypes.Prime) &&
                Owner.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Prime))
            {
                if (null == Owner.modifierComponent.currentModifier.parentComponent)
                {
                    Owner.modifierComponent.currentModifier.parentComponent = Owner.modifierComponent;
                }
                // A prime entity that is not owned applies its own modifier to the node it
                // reaches.
                if (Owner is PrimeEntity && !((PrimeEntity) Owner).IsOwned)
                {
                    modComponent.ApplyModifier(Owner.modifierComponent.currentModifier, false);
                }

                if (Owner is BaseEnemyEntity && ((BaseEnemyEntity) Owner).isAbleToCapturePrime)
                {
                    // nodeValue is read before the apply below, so it is the node's prime value on
                    // arrival.
                    var ownerModifier = Owner.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Prime);
                    var nodeModifier = modComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Prime);
                    var ownerValue = ownerModifier.modValue;
                    var nodeValue = nodeModifier.modValue;

                    // If the owner's prime is at least the node's in magnitude, the owner's field
                    // becomes the node's value negated before it is applied to the node; for
                    // example, owner 3 and node 2 set the owner's field to -2.
                    if (Mathf.Abs(ownerValue) >= Mathf.Abs(nodeValue))
                    {
                        Owner.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Prime).modValue =
                            -nodeValue;
                    }
                    modComponent.ApplyModifier(Owner.modifierComponent.currentModifier, false);
                    // If the node had no prime on arrival and a later checkpoint remains, the path
                    // is re-planned from the current node straight to the last checkpoint. The
                    // current position is kept, and the walk is reset and re-enabled.
                    if (nodeValue == 0 && TargetCheckpointIndex < CheckpointNodes.Length - 1)
                    {
                        currentPosition = transform.position;
                        InitPath(CheckpointNodes, CheckpointNodes.Length - 1, _currentNode);
                        Reset();
                        isAbleToMove = true;
                    }
                }
            }
        }

        // No target left means the walk is over: the finish callback runs and, if
        // deactivateOnReachedFinish is set, the owner is deactivated.
        if (_targetTransform == null)
        {
            _hasReachedFinish = true;
            OnReachedFinish();
            if (deactivateOnReachedFinish)
            {
                Owner.Deactivate();
            }
        }
    }

    public override void StartStopWithDelay(bool start, float delay)
    {
        // Start and stop requests are ignored while there is no leg to walk.
        if (_currentVectorNode != null)
        {
            base.StartStopWithDelay(start, delay);
        }
    }

    private VectorNode<MapWaypointEntity> CalcNextVectorNode()
    {
        // Passes the component's own fields by ref, so the step changes the live walk state.
        _currentNode = GetNextNode(ref _targetCheckpointIndex, ref _currentVectorNode);
        return _currentVectorNode;
    }

    public int NodesCountToCheckpoint()
    {
        // No checkpoints returns int.MaxValue and an ended leg returns 0; otherwise the result is
        // the current vector node's NodesCount.
        if (_checkpointNodes.Length < 1)
            return int.MaxValue;

        if (_currentVectorNode == null)
            return 0;
        return _currentVectorNode.NodesCount;
    }

    /// <summary>
    /// Takes one step along the chain, working on ref arguments so look-ahead callers can step
    /// copies. If the new vector node ends the leg, the method returns that end node. When another
    /// checkpoint follows, it increments the index and builds the next leg from that node.
    /// Otherwise it returns the node of the vector after the new position. A null chain returns
    /// null.
    /// </summary>
    private Node<MapWaypointEntity> GetNextNode(ref int targetCheckpointIndex,
                                                ref VectorNode<MapWaypointEntity> currentVectorNode)
    {
        Node<MapWaypointEntity> nextNode = null;

        if (currentVectorNode == null)
            return nextNode;

        // A chain that already has no successor is not moved.
        currentVectorNode = currentVectorNode.NextVector == null ? currentVectorNode : currentVectorNode.NextVector;

        if (currentVectorNode.NextVector == null)
        {
            nextNode = currentVectorNode.Node;
            if (targetCheckpointIndex + 1 < _checkpointNodes.Length)
            {
                targetCheckpointIndex++;
                currentVectorNode = MapManager.Instance.PathManager.GetVectorNode(nextNode,
                                                                                  _checkpointNodes[
                                                                                      targetCheckpointIndex]);
                // A new leg with no second vector node counts as the end of the walk.
                if (currentVectorNode.NextVector == null)
                {
                    currentVectorNode = null;
                }
            }
            else
            {
                currentVectorNode = null;
            }
        }
        else
        {
            nextNode = currentVectorNode.NextVector.Node;
        }
        return nextNode;
    }

    public Node<MapWaypointEntity> GetTargetNode(int offset)
    {
        // Returns the current node for offset 0, a negative offset, or no next vector. Otherwise
        // it steps offset times on copies, and stepping past the path's end yields null.
        if (_currentVectorNode == null || _currentVectorNode.NextVector == null || offset < 0)
            return _currentNode;

        int targetCheckpointIndex = _targetCheckpointIndex;
        var currentVectorNode = _currentVectorNode;
        Node<MapWaypointEntity> currentNode = _currentNode;
        for (int i = 0; i < offset; i++)
        {
            currentNode = GetNextNode(ref targetCheckpointIndex, ref currentVectorNode);
        }
        return currentNode;
    }

    /// <summary>
    /// Looks up to offset steps ahead but stops before the leg's last node or at a prime tile, and
    /// returns the node before the stop. For example, offset 3 with a prime tile two steps ahead
    /// returns the node one step ahead.
    /// </summary>
    public Node<MapWaypointEntity> GetTargetNodeOrBeforeFinish(int offset)
    {
        if (_currentVectorNode == null || _currentVectorNode.NextVector == null || offset < 0)
            return _currentNode;

        int targetCheckpointIndex = _targetCheckpointIndex;
        var currentVectorNode = _currentVectorNode;
        Node<MapWaypointEntity> currentNode = _currentNode;
        Node<MapWaypointEntity> prevNode = _currentNode;
        for (int i = 1; i <= offset; i++)
        {
            // When the next vector node ends the leg, the first step returns null and later steps
            // return the last node passed.
            if (currentVectorNode.NextVector.NextVector == null)
            {
                if (i == 1)
                {
                    return null;
                }
                break;
            }

            if (null != currentNode.Value && currentNode.Value.tileType == TileTypes.Prime)
            {
                break;
            }
            else
            {
                prevNode = currentNode;
            }
            currentNode = GetNextNode(ref targetCheckpointIndex, ref currentVectorNode);
        }
        return prevNode;
    }
}
