/*
 * Moves an owner entity along checkpoint legs of waypoint nodes and applies modifiers from the
 * nodes it reaches. InitPath stores the checkpoints, the target index and the start node and
 * builds the first leg. onReset positions and aims the owner. Each OnReachedTarget advances the
 * shared walk state through GetNextNode, exchanges lives and prime modifiers with the node and the
 * game, and raises the finish once no target transform remains. GetTargetNode previews steps ahead
 * on copies of that state.
 */
using System;
using com.fenbenix.td.ai;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.map;
using UnityEngine;

public class MoveByPathComponent2 : MoveComponent
{
    /// <summary>
    /// Walk state: the node reached or aimed at, the current leg's vector chain (null when no leg
    /// is left), the checkpoints and the index of the checkpoint being walked to.
    /// </summary>
    private Node<MapWaypointEntity> _currentNode;
    private VectorNode<MapWaypointEntity> _currentVectorNode;
    private Node<MapWaypointEntity>[] _checkpointNodes;
    private int _targetCheckpointIndex;

    public Node<MapWaypointEntity> CurrentNode
    {
        get { return _currentNode; }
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
    /// A positive orderedPathsIndex is mapped to a checkpoint index through the node of that
    /// segment's toTile; with zero or one checkpoint it is forced to 0.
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
    /// One named tile and no checkpoints, so the owner has no leg to walk.
    /// </summary>
    public void InitPath(string tileName)
    {
        InitPath(new Node<MapWaypointEntity>[0], 0, MapManager.Instance.PathManager.GetPathNodeByKey(tileName));
    }

    public void InitPath(Node<MapWaypointEntity>[] checkpointNodes, int targetCheckpointIndex, Node<MapWaypointEntity> currentNode)
    {
        _checkpointNodes = checkpointNodes;

        if (checkpointNodes.Length == 0)
        {
            _currentNode = currentNode;
            _targetCheckpointIndex = 0;
            _currentVectorNode = null;
        }
        else if (checkpointNodes.Length == 1)
        {
            _currentNode = checkpointNodes[0];
            _targetCheckpointIndex = 0;
            _currentVectorNode = null;
        }
        else
        {
            // Without a start node, the owner starts at the checkpoint before the target, and a
            // target of 0 becomes 1; for example, index 3 starts at checkpoint 2.
            if (currentNode == null)
            {
                if (targetCheckpointIndex == 0)
                {
                    _currentNode = checkpointNodes[0];
                    _targetCheckpointIndex = 1;
                }
                else
                {
                    _currentNode = checkpointNodes[targetCheckpointIndex - 1];
                    _targetCheckpointIndex = targetCheckpointIndex;
                }
            }
            else
            {
                _currentNode = currentNode;
                _targetCheckpointIndex = targetCheckpointIndex;
            }

            // Only the first leg is built here; GetNextNode builds each following one.
            _currentVectorNode = MapManager.Instance.PathManager.GetVectorNode(_currentNode, _checkpointNodes[_targetCheckpointIndex]);
        }
    }

    protected override void onReset()
    {
        base.onReset();

        // Reads the current node's info, so InitPath must have set a current node before the
        // reset.
        GameObjectInfo currentNodeInfo = _currentNode.Value.info;

        if (calculateProximity)
        {
            // The proximity radius is the x half-extent of the node mesh times the node's x scale;
            // for example, extents 0.5 and scale 2 give 1.
            distanceProximity = currentNodeInfo.mesh.mesh.bounds.extents.x * currentNodeInfo.transform.localScale.x;
        }

        if (_currentPosition == Vector3.zero)
        {
            Owner.info.transform.position = currentNodeInfo.transform.position;
        }

        // With no leg, the owner occupies its node and counts as finished.
        if (_currentVectorNode == null)
        {
            _currentNode.Value.occupiedBy = Owner;
            _currentNode.Value.occupied = true;
            _hasReachedFinish = true;
        }
            

        _hasReachedTarget = false;

        // A leg already at its checkpoint is advanced before a target is picked.
        if (_currentVectorNode != null && _currentVectorNode.NextVector == null)
        {
            CalcNextVextorNode();
        }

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
            // Steps forward; a null leg afterwards clears the target, which triggers the finish
            // block below.
            CalcNextVextorNode();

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
            ModifierComponent modifierComponentToApply = _currentNode.Value.LookupComponentByType<ModifierComponent>();
            if (Owner is BaseEnemyEntity)
            {
                // For an enemy on a node with a Lives field, the node's modifier is applied to the
                // game's modifier.
                if (modifierComponentToApply.currentModifier.HasModifierField(ModifierFieldTypes.Lives))
                {
                    if (null != MapManager.Instance.map.primeTile)
                    {
                        if (((BaseEnemyEntity) Owner).isCarryingPrime)
                        {
                            // With a prime tile, only prime carriers cost lives. The node's copied
                            // Prime field is retyped to Lives before it is applied.
                            com.fenbenix.td.affecting.modifiers.Modifier tempModifier = modifierComponentToApply.currentModifier.DeepCopy();
                            var tempMod = tempModifier.GetFieldByType(ModifierFieldTypes.Prime);
                            if (null != tempMod)
                            {
                                tempMod.modType = ModifierFieldTypes.Lives;
                            }
                            GameManager.Instance.modifierComponent.ApplyModifier(tempModifier, false);

                        }
                    }
                    else
                    {
                        GameManager.Instance.modifierComponent.ApplyModifier(modifierComponentToApply.currentModifier, false); 
                    }


                    // After the apply, an enemy is passed to AddToKillList if lives remain.
                    if (GameManager.Instance.modifierComponent.currentModifier.fields[ModifierFieldTypes.Lives].modValue >
                         0)
                    {
                        ((BaseEnemyEntity)Owner).AddToKillList();
                    }
                }
                // When both the node and the owner have a Prime field, the owner's modifier gets a
                // parent component if missing and is then applied to the node.
                if (modifierComponentToApply.currentModifier.HasModifierField(ModifierFieldTypes.Prime) && Owner.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Prime))
                {
                    if (null == Owner.modifierComponent.currentModifier.parentComponent)
                    {
                        Owner.modifierComponent.currentModifier.parentComponent = Owner.modifierComponent;
                    }
                    if (Owner is PrimeEntity && !((PrimeEntity)Owner).IsOwned)
                    {
                        modifierComponentToApply.ApplyModifier(Owner.modifierComponent.currentModifier, false);
                    }
                    // Only enemies not carrying prime apply their modifier to the node.
                    if (Owner is BaseEnemyEntity && !((BaseEnemyEntity)Owner).isCarryingPrime)
                    {
                        modifierComponentToApply.ApplyModifier(Owner.modifierComponent.currentModifier, false);
                    }
                }
            }
        }

        // No target left ends the walk: the finish callback runs and, if configured, the owner is
        // deactivated.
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
        // Ignored while there is no leg to walk.
        if (_currentVectorNode != null)
        {
            base.StartStopWithDelay(start, delay);
        }
    }

    private VectorNode<MapWaypointEntity> CalcNextVextorNode()
    {
        // Steps the component's own fields by ref.
        _currentNode = GetNextNode(ref _targetCheckpointIndex, ref _currentVectorNode);
        return _currentVectorNode;
    }

    public int NodesCountToCheckpoint()
    {
        // No checkpoints returns int.MaxValue and an ended leg returns 0.
        if (_checkpointNodes.Length < 1)
            return int.MaxValue;

        if (_currentVectorNode == null)
            return 0;
        return _currentVectorNode.NodesCount;
    }

    /// <summary>
    /// Advances the ref chain one vector node. At a leg's end it returns the end node and builds
    /// the next leg if a checkpoint follows; otherwise the leg becomes null. In the other case it
    /// returns the node after the new position.
    /// </summary>
    private Node<MapWaypointEntity> GetNextNode(ref int targetCheckpointIndex, ref VectorNode<MapWaypointEntity> currentVectorNode)
    {
        Node<MapWaypointEntity> nextNode = null;

        if (currentVectorNode == null)
            return nextNode;

        currentVectorNode = currentVectorNode.NextVector == null ? currentVectorNode : currentVectorNode.NextVector;

        if (currentVectorNode.NextVector == null)
        {
            nextNode = currentVectorNode.Node;
            if (targetCheckpointIndex + 1 < _checkpointNodes.Length)
            {
                targetCheckpointIndex++;
                currentVectorNode = MapManager.Instance.PathManager.GetVectorNode(nextNode, _checkpointNodes[targetCheckpointIndex]);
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
        // Looks ahead on copies. A negative offset or 0 skips the loop and returns the current
        // node, and stepping past the end yields null.
        if (_currentVectorNode == null || _currentVectorNode.NextVector == null)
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
}
