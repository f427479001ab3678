/*
 * Keeps a graph of navigation nodes and answers queries over it: the nearest node, nodes by tag, a
 * random tagged node, and A* routes. Each node has a position, a radius, a tag bitmask and
 * connections stored as indices. Routes come back as a Path of waypoints that units can sample by
 * distance. The first instance to run Awake becomes the shared Instance and builds a per-bit index
 * of node indices; any later instance converts its nodes to world space, merges them into that
 * Instance through AddNodes, hands over its children and destroys itself.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pegasus.Navigation
{
    public class UnitNavigation : MonoBehaviour
    {
        #region NODE_CLASSES
        [Serializable]
        public enum NodeType
        {
            None = 0,
            Action
        }

        /// <summary>
        /// Bit flags tested with Node.HasFlags; Default gives new nodes a radius only, and All sets
        /// every bit a signed int can hold.
        /// </summary>
        [Serializable]
		[Flags]
        public enum NodeFlags
        {
			None       = 0,
            HasRadius  = 1 << 0,
            HasRotation= 1 << 1,
			
			Default    = HasRadius,
			All        = int.MaxValue
        }

        /// <summary>
        /// Per-node camera settings; Clone copies only Spline and Name, so a clone's focus settings
        /// start from these field defaults.
        /// </summary>
        [Serializable]
        public class NodeCamera
        {
            public CameraSpline     Spline;
            public string           Name = String.Empty;
            public bool             FocusOverride;
            public float            FocusDuration = 0.8f;
            public AnimationCurve   FocusEasing = AnimationCurve.EaseInOut(0,0,1,1);
        }
        
        /// <summary>
        /// A graph vertex. Connections holds indices into UnitNavigation.Nodes rather than
        /// references, so they must be rewritten whenever node positions shift, as RemoveNode does.
        /// Bit i of Tags pairs with tag name slot i in UnitNavigationTagNames.
        /// </summary>
        [Serializable]
        public class Node
        {
            public int              Tags;
            public string           Name;
            public int              CharacterIndex;
            public Vector3          Position;
            public Quaternion       Rotation;
            public float            Radius;
            public NodeFlags        Flags = NodeFlags.Default;
            public NodeCamera       Camera = new NodeCamera();
            public List<int>        Connections = new List<int>();

            /// <summary>
            /// Units registered through AddOccupant and RemoveOccupant; starts with room for
            /// kDefaultOccupantsCapacity entries and is not copied by Clone.
            /// </summary>
            public List<UnitNavigator> Occupants = new List<UnitNavigator>(kDefaultOccupantsCapacity);

            public Node()
            {
            }

            /// <summary>
            /// Connections is copied into the clone's own list, so AddNodes can remap the clone's
            /// indices without touching the source; Occupants starts empty.
            /// </summary>
            public Node Clone()
            {
                Node clone = new Node();
                clone.Tags     = this.Tags;
                clone.Position = this.Position;
                clone.Rotation = this.Rotation;
                clone.Radius   = this.Radius;
                clone.Flags    = this.Flags;
                clone.Name     = this.Name;
                clone.CharacterIndex = this.CharacterIndex;

                clone.Connections.AddRange(this.Connections);

                clone.Camera.Spline = this.Camera.Spline;
                clone.Camera.Name   = this.Camera.Name;
                return clone;
            }

            /// <summary>
            /// True only when every bit of tagsMask is set, so a zero mask always passes;
            /// HasAnyOfTags needs at least one shared bit and so returns false for zero.
            /// </summary>
            public bool HasTags(int tagsMask)
            {
                return (Tags & tagsMask) == tagsMask;
            }

            public bool HasAnyOfTags(int tagsMask)
            {
                return (Tags & tagsMask) != 0;
            }

            public bool HasFlags(NodeFlags flagsMask)
            {
                return (Flags & flagsMask) == flagsMask;
            }

            /// <summary>
            /// Point test: true when position lies within Radius of the centre in 3D, with
            /// float.Epsilon as slack.
            /// </summary>
            public bool Contains(Vector3 position)
            {
                return (position - Position).magnitude - Radius <= float.Epsilon;
            }

            /// <summary>
            /// Sphere-in-sphere test: distance plus the other radius must not exceed Radius.
            /// Example: Radius 2 and a sphere of radius 1 centred 0.5 away gives 0.5 - 2 + 1 =
            /// -0.5, so it is contained; centred 1.5 away gives 0.5 and it is not.
            /// </summary>
            public bool Contains(Vector3 position, float radius)
            {
                return (position - Position).magnitude - Radius + radius <= float.Epsilon;
            }

            public void AddOccupant(UnitNavigator unit)
            {
                Occupants.Add(unit);
            }

            public void RemoveOccupant(UnitNavigator unit)
            {
                Occupants.Remove(unit);
            }
        }

        /// <summary>
        /// Ordered waypoints from start to end. Each Offset's Length is the distance to the next
        /// waypoint (0 on the last), its Distance is the sum of the Lengths before it, and
        /// Path.Length is the total; the methods below update these together when they edit the
        /// list.
        /// </summary>
        public class Path
        {
            /// <summary>
            /// Radius is how far from Position a sampled point still counts as being at Node; Node
            /// -1 marks a point attributed to no graph node.
            /// </summary>
            public class Offset
            {
                public int Node;
                public Vector3 Position;
                public Quaternion Rotation;
                public float Distance;
                public float Length;
                public float Radius;

                public Offset() {}

                public Offset(int node, Vector3 position, Quaternion rotation, float distance, float length, float radius)
                {
                    Node = node;
                    Position = position;
                    Rotation = rotation;
                    Distance = distance;
                    Length = length;
                    Radius = radius;
                }
            }
            
            public List<Offset> Offsets = new List<Offset>();
            public float        Length;

            public Path()
            {
            }

            /// <summary>
            /// Samples the path at a distance from its start into the caller's offset, which must
            /// already exist. It walks the segments, subtracting each passed segment's Length, then
            /// interpolates position and radius inside the segment it lands in and faces along that
            /// segment. Example: segment Lengths 3 and 4 with distance 5: 5 &gt; 3 leaves 2, 2
            /// &lt;= 4 gives ratio 0.5, halfway along the second segment. Returns false only for an
            /// empty path.
            /// </summary>
            public bool GetOffsetAt(float distance, ref Offset offset)
            {
                int pointCount = this.Offsets.Count;

                if (pointCount <= 0)
                    return false;

                for (int i = 1; i < pointCount; ++i)
                {
                    float segmentLength = this.Offsets[i - 1].Length;
                    if (distance <= segmentLength)
                    {
                        Vector3 segmentVector = this.Offsets[i].Position - this.Offsets[i-1].Position;
                        // The clamp keeps a negative input at the first waypoint instead of
                        // extrapolating behind it.
                        float ratio = Mathf.Clamp01(distance / segmentLength);
                        offset.Position = Vector3.Lerp(this.Offsets[i-1].Position, this.Offsets[i].Position, ratio);
                        offset.Rotation = Quaternion.LookRotation(segmentVector.normalized);
                        offset.Distance = distance;
                        offset.Radius = Mathf.Lerp(this.Offsets[i-1].Radius, this.Offsets[i].Radius, ratio);

                        UnitNavigation navigation = UnitNavigation.Instance;

						// A node is reported only inside a waypoint's radius zone. Within the end
						// waypoint's Radius of the segment end, it is that waypoint's node. Within
						// the start waypoint's Radius of the segment start, it is the start node.
						// Between the two zones it is -1, and where the zones overlap the end zone
						// is checked first.
						if (distance >= (segmentLength - this.Offsets[i].Radius))
						{
							offset.Node = this.Offsets[i].Node;
						}
						else if (distance <= this.Offsets[i-1].Radius)
						{
							offset.Node = this.Offsets[i-1].Node;
						}
						else
						{
							offset.Node = -1;
						}
                        
                        return true;
                    }
                    distance -= segmentLength;
                }

                // Beyond the total length, or with a single waypoint, the last waypoint is
                // returned as is.
                Offset lastOffset = this.Offsets[pointCount - 1];
                offset.Node = lastOffset.Node;
                offset.Position = lastOffset.Position;
                offset.Rotation = lastOffset.Rotation;
                offset.Distance = lastOffset.Distance;
                offset.Radius = lastOffset.Radius;
                return true;
            }

            /// <summary>
            /// Grows the path one waypoint at a time, merging consecutive points that share a node
            /// index. A different node appends a waypoint and closes the previous segment; the same
            /// node as the last waypoint just moves it and recomputes the final segment. Example:
            /// last waypoint at (0,0,0) with node 1; adding (3,0,4) with node 2 sets the previous
            /// Length to 5 and the new Distance to 5; adding (6,0,8) with node 2 again moves it,
            /// making that Length 10. With the default -1, consecutive calls keep moving the same
            /// unattributed waypoint.
            /// </summary>
            public void ReplaceOrExtendAtEnd(Vector3 position, int nodeIndex = -1)
            {
                int offsetCount = Offsets.Count;
                if (offsetCount <= 0)
                {
                    Offsets.Add(new Offset(nodeIndex, position, Quaternion.identity, 0f, 0f, 0f));
                }
                else if (this.Offsets[offsetCount - 1].Node != nodeIndex)
                {
                    Offset prevOffset = Offsets[offsetCount - 1];

                    Vector3 segment = (position - prevOffset.Position);
                    Quaternion rotation = Quaternion.LookRotation(segment.normalized);
                    
                    prevOffset.Length = segment.magnitude;
                    float distance = prevOffset.Distance + prevOffset.Length;
                    Offsets.Add(new Offset(nodeIndex, position, rotation, distance, 0f, 0f));
                    Length += prevOffset.Length;
                }
                else
                {
                    int lastOffsetIndex = offsetCount - 1;

                    Offsets[lastOffsetIndex].Position = position;

                    if (offsetCount > 1)
                    {
                        int prevIndex = offsetCount - 2;

                        // The old segment length is subtracted before recomputing, so Path.Length
                        // changes only by the difference.
                        Length -= Offsets[prevIndex].Length;
                        Offsets[prevIndex].Length = (position - Offsets[prevIndex].Position).magnitude;

                        Offsets[lastOffsetIndex].Distance = Offsets[prevIndex].Distance + Offsets[prevIndex].Length;

                        Length += Offsets[prevIndex].Length;
                    }
                }
            }

            /// <summary>
            /// Cuts the path at the latest waypoint belonging to nodeIndex. That waypoint moves to
            /// position and becomes the end with Length 0, every later waypoint is dropped, and
            /// Path.Length becomes its Distance. The first waypoint is never matched, and if no
            /// later waypoint has the node the path is left unchanged.
            /// </summary>
            public void ClipAtEnd(int nodeIndex, Vector3 position)
            {
                for (int i = Offsets.Count - 1; i > 0; --i)
                {
                    if (Offsets[i].Node == nodeIndex)
                    {
                        Offsets[i-1].Length = (position - Offsets[i-1].Position).magnitude;
                        Length = Offsets[i].Distance = Offsets[i-1].Distance + Offsets[i-1].Length;
                        
                        Offsets[i].Length = 0f;
                        Offsets[i].Position = position;
                        Offsets.RemoveRange(i + 1, Offsets.Count - i - 1);
                        return;
                    }
                }
            }

            /// <summary>
            /// Shortens the path so it ends at the given distance from the start. The path is left
            /// unchanged for a distance at or beyond the end, for an empty or single-waypoint path,
            /// or when no waypoint's Distance is at or before the cut.
            /// </summary>
            public void ClipAtDistance(float distance)
            {
                int offsetCount = Offsets.Count;
                int lastOffsetIndex = offsetCount - 1;

                if (lastOffsetIndex >= 0 && distance >= Offsets[lastOffsetIndex].Distance)
                    return;

                // Walks segments backwards; prevIndex is the later waypoint and nextIndex the
                // earlier one, so the first segment found whose start Distance is at or before the
                // cut contains it.
                for (int prevIndex = lastOffsetIndex; prevIndex > 0; --prevIndex)
                {
                    int nextIndex = prevIndex - 1;
                    if (Offsets[nextIndex].Distance <= distance)
                    {
                        Vector3 direction = Offsets[prevIndex].Position - Offsets[nextIndex].Position;
                        float distanceBhind = distance - Offsets[nextIndex].Distance;
                        float distanceAhead = distance - Offsets[prevIndex].Distance;
                        
                        // If the cut falls within the start waypoint's radius, that waypoint
                        // slides forward to the cut and becomes the end. If it falls within the
                        // end waypoint's radius, the end slides back (distanceAhead is never
                        // positive here) and is kept. Otherwise the end waypoint moves to the
                        // exact cut point with radius 0. Example: Distances 0, 10, 20, radii 1,
                        // cut at 15: 5 and -5 both lie outside 1, so the last waypoint moves to 15
                        // and Length becomes 15.
                        if (Mathf.Abs(distanceBhind) <= Offsets[nextIndex].Radius)
                        {
                            Offsets[nextIndex].Position = Offsets[nextIndex].Position + distanceBhind * direction.normalized;
                            Offsets.RemoveRange(prevIndex, Offsets.Count - prevIndex);
                        }
                        else if (Mathf.Abs(distanceAhead) <= Offsets[prevIndex].Radius)
                        {
                            Offsets[prevIndex].Position = Offsets[prevIndex].Position + distanceAhead * direction.normalized;
                            Offsets.RemoveRange(prevIndex + 1, lastOffsetIndex - prevIndex);
                        }
                        else
                        {
                            Offsets[prevIndex].Position = Offsets[nextIndex].Position + distanceBhind * direction.normalized;
                            Offsets[prevIndex].Radius = 0f;
                            Offsets[prevIndex].Rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
                            Offsets.RemoveRange(prevIndex + 1, lastOffsetIndex - prevIndex);
                        }

                        // The new final segment and the total are recomputed from the moved end so
                        // Distance, Length and Path.Length agree again.
                        int endIndex = Offsets.Count - 1;
                        if (endIndex > 0)
                        {
                            Offsets[endIndex - 1].Length = (Offsets[endIndex].Position - Offsets[endIndex - 1].Position).magnitude;
                            Offsets[endIndex].Distance = Offsets[endIndex - 1].Distance + Offsets[endIndex - 1].Length;
                        }
                        Offsets[endIndex].Length = 0f;
                        Length = Offsets[endIndex].Distance;
                        return;
                    }
                }
            }
        }
        #endregion

        #region CONSTANTS
        private const NodeFlags kDefaultNodeFlags = NodeFlags.HasRadius;
        private const int kDefaultOccupantsCapacity = 4;
        #endregion

        #region VARIABLES
        /// <summary>
        /// A node's index in this list is its identity, used by Connections, the tag index, Path
        /// offsets and every query's result.
        /// </summary>
        public List<Node> Nodes = new List<Node>();

        /// <summary>
        /// Maps tag bit (1 &lt;&lt; i) to the indices of nodes carrying that bit, built in Awake
        /// for each tag name slot. AddNodes reads it with the indexer, so it expects an entry for
        /// every bit below the tag-name count.
        /// </summary>
        Dictionary<int, List<int>> _nodesByTag = new Dictionary<int, List<int>>();
                
        /// <summary>
        /// Scratch state for FindPath's A* search, cleared at the start of each call. _gScore is
        /// the best known travelled distance, _fScore adds the straight-line distance to the
        /// target, and _cameFrom records the predecessor used to rebuild the route.
        /// </summary>
        private HashSet<int> _closedSet = new HashSet<int>();
        private HashSet<int> _openSet = new HashSet<int>();
        private Dictionary<int, int> _cameFrom = new Dictionary<int, int>();
        private Dictionary<int, float> _gScore = new Dictionary<int, float>();
        private Dictionary<int, float> _fScore = new Dictionary<int, float>();

        /// <summary>
        /// Set by the first instance to run Awake; later instances merge into it.
        /// </summary>
        public static UnitNavigation Instance { get; private set; }
        #endregion
        
        #region NAVIGATION_METHODS
        /// <summary>
        /// Deletes a node and shifts every stored index above it down by one, because List.RemoveAt
        /// moves later nodes up. Example: removing node 2 turns a Connections list [1, 2, 4] into
        /// [1, 3]. Only Connections and the tag index are rewritten.
        /// </summary>
        public void RemoveNode(int nodeIndex)
        {
            int nodesCount = Nodes.Count;

            for (int i = 0; i < nodesCount; ++i)
            {
                if (i == nodeIndex)
                    continue;

                Node node = Nodes[i];

                int connectionCount = node.Connections.Count;
                int j = 0;
                while (j < connectionCount)
                {
                    if (node.Connections[j] < nodeIndex)
                    {
                        ++j;
                    }
                    else if (node.Connections[j] > nodeIndex)
                    {
                        --node.Connections[j];
                        ++j;
                    }
                    else
                    {
                        // Not advancing j keeps the scan on the element that slid into this slot,
                        // and the count shrinks with the list.
                        node.Connections.RemoveAt(j);
                        --connectionCount;
                    }
                }
            }

            // List.Remove drops the first matching entry, then indices above the removed one shift
            // down like the connections.
            foreach (var nodesByTag in _nodesByTag.Values)
            {
                nodesByTag.Remove(nodeIndex);
                for (int k = 0; k < nodesByTag.Count; ++k)
                {
                    if (nodesByTag[k] > nodeIndex)
                        --nodesByTag[k];
                }
            }

            // The node is removed last, after every reference has been rewritten against the old
            // numbering.
            Nodes.RemoveAt(nodeIndex);
        }

        /// <summary>
        /// Merges a batch of nodes whose Connections index into the batch itself. An incoming node
        /// that overlaps an existing node (one fully containing the other per Contains) is folded
        /// into the first such node; the rest are appended in batch order. Only nodes present
        /// before the call are candidates, so two overlapping incoming nodes are both appended.
        /// </summary>
        public void AddNodes(List<Node> nodes)
        {
            int nodeCount = nodes.Count;

            // Fill in newNodesToNewIndices
            var newNodesToNewIndices = new List<int>(nodeCount);
            int currentNodeCount = Nodes.Count;
            int freeIndex = currentNodeCount;
            // freeIndex hands out appended positions in batch order, and the next pass appends in
            // the same order, so each clone lands at exactly its mapped index. Example: with 5
            // existing nodes and a batch of three where only the second overlaps node 3, the map
            // is [5, 3, 6].
            for (int i = 0; i < nodeCount; ++i)
            {
                int freeSlot = -1;
                for (int j = 0; j < currentNodeCount; ++j)
                {
                    if (Nodes[j].Contains(nodes[i].Position, nodes[i].Radius) ||
                        nodes[i].Contains(Nodes[j].Position, Nodes[j].Radius))
                    {
                        freeSlot = j;
                        break;
                    }
                }

                if (freeSlot != -1)
                    newNodesToNewIndices.Add(freeSlot);
                else
                    newNodesToNewIndices.Add(freeIndex++);
            }

            var tagNames = UnitNavigationTagNames.Instance.Tags;
            var size = tagNames.Length;

            // Fill array with new nodes
            for (int newNodeIndex = 0; newNodeIndex < nodeCount; ++newNodeIndex)
            {
                int newIndex = newNodesToNewIndices[newNodeIndex];
                if (newIndex >= currentNodeCount)
                {
                    Node newNode = nodes[newNodeIndex].Clone();
                    
                    int newConnectionsCount = newNode.Connections.Count;
                    // Fix connections
                    for (int i = 0; i < newConnectionsCount; ++i)
                    {
                        // Batch-relative connection indices go through the map, so links to a
                        // merged node point at the existing node it was folded into.
                        newNode.Connections[i] = newNodesToNewIndices[newNode.Connections[i]];
                    }

                    Nodes.Add(newNode);
                    // Only tag bits with a name slot are indexed.
                    for (int tagIndex = 0; tagIndex < size; ++tagIndex)
                    {
                        int tag = 1 << tagIndex;
                        if ((newNode.Tags & tag) != 0)
                        {
                            _nodesByTag[tag].Add(newIndex);
                        }
                    }
                }
            }
            
            // Update nodes
            for (int newNodeIndex = 0; newNodeIndex < nodeCount; ++newNodeIndex)
            {
                // Merged nodes keep the larger radius, gain the incoming node's links in both
                // directions without duplicates, and gain any tag bits they lacked, with the tag
                // index updated to match.
                int newIndex = newNodesToNewIndices[newNodeIndex];
                if (newIndex < currentNodeCount)
                {
                    var oldNode = Nodes[newIndex];
                    var newNode = nodes[newNodeIndex];

                    oldNode.Radius = Mathf.Max(oldNode.Radius, newNode.Radius);
                    
                    // Update connections
                    int newNodeConnections = nodes[newNodeIndex].Connections.Count;
                    for (int i = 0; i < newNodeConnections; ++i)
                    {
                        int connectionIndex = newNodesToNewIndices[nodes[newNodeIndex].Connections[i]];
                        // Add connection
                        if (!oldNode.Connections.Contains(connectionIndex))
                            oldNode.Connections.Add(connectionIndex);

                        // Add ourselves to connections's connections
                        if (!Nodes[connectionIndex].Connections.Contains(newIndex))
                            Nodes[connectionIndex].Connections.Add(newIndex);
                    }

                    for (int tagIndex = 0; tagIndex < size; ++tagIndex)
                    {
                        int tag = 1 << tagIndex;
                        if (newNode.HasTags(tag) && !oldNode.HasTags(tag))
                        {
                            oldNode.Tags |= tag;
                            _nodesByTag[tag].Add(newIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan by squared distance, which orders like distance without a square root. Nodes
        /// sharing no bit with allowedTags are skipped, so untagged nodes are never returned even
        /// with the default mask. Ties keep the lower index, and -1 means no candidate.
        /// </summary>
        public int FindClosestNode(Vector3 position, int allowedTags = int.MaxValue)
        {
            int nodeCount = Nodes.Count;

            int closestIndex = -1;
            float closestDistanceSqr = float.PositiveInfinity;

            for (int i = 0; i < nodeCount; ++i)
            {
                if ((Nodes[i].Tags & allowedTags) == 0)
                    continue;

                float distanceSqr = (Nodes[i].Position - position).sqrMagnitude;
                if (distanceSqr < closestDistanceSqr)
                {
                    closestIndex = i;
                    closestDistanceSqr = distanceSqr;
                }
            }

            return closestIndex;
        }

        /// <summary>
        /// Uniform point on a disc of the node's Radius in the XZ plane at the node's height;
        /// FindPath uses it to vary waypoint positions.
        /// </summary>
        public Vector3 GetRandomPositionInsideNode(int nodeIndex)
        {
            var node = this.Nodes[nodeIndex];
            var offset = node.Radius * UnityEngine.Random.insideUnitCircle;
            return new Vector3(node.Position.x + offset.x, node.Position.y, node.Position.z + offset.y);
        }

        /// <summary>
        /// Fills result with the nodes carrying every bit of requiredTags and none of
        /// disallowedTags, creating the list if null and clearing it otherwise. Candidates come
        /// only from the per-bit lists of the required bits.
        /// </summary>
        public void FindAllNodesWithTag(ref List<int> result, int requiredTags, int disallowedTags = 0)
        {
			if (result == null)
                result = new List<int>();

            result.Clear();

            // tag > 0 stops the shift at the sign bit, and requiredTags >= tag stops it after the
            // highest set bit, so 0 or a negative mask visits nothing. Example: requiredTags 5
            // visits bits 1 and 4, skipping 2, and ends at 8; a node with tags 7 is in both lists
            // but is added once.
            for (int tag = 1; tag > 0 && requiredTags >= tag; tag <<= 1)
            {
                List<int> nodesByTag;
                if ((requiredTags & tag) != 0 && _nodesByTag.TryGetValue(tag, out nodesByTag))
                {
                    int nodeCount = nodesByTag.Count;
                    for (int i = 0; i < nodeCount; ++i)
                    {
                        int nodeIndex = nodesByTag[i];
                        if (Nodes[nodeIndex].HasTags(requiredTags) &&
                            !Nodes[nodeIndex].HasAnyOfTags(disallowedTags) &&
                            !result.Contains(nodesByTag[i]))
                        {
                            result.Add(nodesByTag[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks a node from the allowed tag lists with each list entry equally likely, so a node
        /// carrying two allowed tags is twice as likely to be chosen. source is skipped by stepping
        /// to the next entry of the same list. Returns -1 when the allowed lists are empty.
        /// </summary>
        public int FindRandomNodeWithTag(int allowedTags, int source = -1)
        {
            int totalWeight = 0;

            int tagsCount = UnitNavigationTagNames.kTagsCount;
            for (int i = 0; i < tagsCount; ++i)
            {
                int tag = (1 << i);
                List<int> nodesByTag;
                if ((allowedTags & tag) != 0 && _nodesByTag.TryGetValue(tag, out nodesByTag))
                {
                    totalWeight += nodesByTag.Count;
                }
            }

            // Example: allowed lists of 3 and 2 entries give random in 0..4. random 4 passes the
            // first list (4 - 3 = 1) and selects entry 1 of the second, or entry 0 if entry 1 is
            // source.
            int random = UnityEngine.Random.Range(0, totalWeight);
            // Runs over the tag slots twice; when every entry of the chosen list is source, random
            // carries on unchanged into the following lists.
            for (int i = 0; i < tagsCount*2; ++i)
            {
                int tagIndex = i % tagsCount;               
                int tag = (1 << tagIndex);
                List<int> nodesByTag;
                if ((allowedTags & tag) != 0 && _nodesByTag.TryGetValue(tag, out nodesByTag))
                {
                    int nodeCount = nodesByTag.Count;
                    if (random < nodeCount)
                    {
                        for (int j = 0; j < nodeCount; ++j)
                        {
                            int nodeIndex       = (random + j) % nodeCount;
                            int nodesByTagIndex = nodesByTag[nodeIndex];
                            if (nodesByTagIndex != source)
                            {
                                return nodesByTagIndex;
                            }
                        }
                    }
                    else
                    {
                        random -= nodesByTag.Count;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Index of the first node whose Name equals name with an ordinal, case-sensitive match, or
        /// -1.
        /// </summary>
        public int FindNodeWithName(string name)
        {
            return this.Nodes.FindIndex(item => item.Name.Equals(name));
        }

        /// <summary>
        /// A* search from sourceIndex to targetIndex over Connections, costing each link by its
        /// straight-line length, with the straight-line distance to the target as heuristic.
        /// Neighbours sharing no bit with tagsMask are never entered; only the source itself is
        /// exempt. Out-of-range indices return false before result is touched. An unreachable
        /// target returns false with result unchanged, apart from being created if null.
        /// </summary>
        public bool FindPath(ref Path result, Vector3 startPosition, int sourceIndex, int targetIndex, int tagsMask = int.MaxValue)
        {
            if (sourceIndex < 0 || sourceIndex >= Nodes.Count)
                return false;
            if (targetIndex < 0 || targetIndex >= Nodes.Count)
                return false;

			if (result == null)
			{
                result = new Path();
			}

            _closedSet.Clear();
            _openSet.Clear();
            _cameFrom.Clear();
            _gScore.Clear();
            _fScore.Clear();
            
            _openSet.Add(sourceIndex);
            _gScore[sourceIndex] = 0;
            // Seeds the search with zero travelled distance at the source and the heuristic as its
            // estimated total.
            _fScore[sourceIndex] = (Nodes[targetIndex].Position - Nodes[sourceIndex].Position).magnitude;

            while (_openSet.Count > 0)
            {
                int x = -1;
                float f = float.PositiveInfinity;

                // Linear scan for the open node with the lowest estimate, so each step costs time
                // proportional to the open set.
                foreach (int i in _openSet)
                {
                    float candidate = 0;
                    if (_fScore.TryGetValue(i, out candidate) && candidate < f)
                    {
                        f = candidate;
                        x = i;
                    }
                }

                if (x == targetIndex)
                {
                    result.Offsets.Clear();

                    // The route is rebuilt backwards through _cameFrom, each waypoint a random
                    // point inside its node with that node's radius. The last waypoint added is
                    // the source, whose position becomes startPosition before the list is
                    // reversed.
                    result.Offsets.Add(new Path.Offset(x, GetRandomPositionInsideNode(x), Nodes[x].Rotation, 0f, 0f, Nodes[x].Radius));

                    while (_cameFrom.ContainsKey(x))
                    {
                        x = _cameFrom[x];

                        result.Offsets.Add(new Path.Offset(x, GetRandomPositionInsideNode(x), Nodes[x].Rotation, 0f, 0f, Nodes[x].Radius));
                    }

                    result.Offsets[result.Offsets.Count - 1].Position = startPosition;

                    result.Offsets.Reverse();

                    int offsetCount = result.Offsets.Count;
                    result.Length = 0f;

                    // Fills each waypoint's Distance, Length and facing from the segment to the
                    // next one. Example: points (0,0,0), (3,0,4), (3,0,10) give Lengths 5 and 6,
                    // Distances 0 and 5, and a total of 11, which also becomes the last waypoint's
                    // Distance.
                    for (int i = 1; i < offsetCount; ++i)
                    {
                        var segment = result.Offsets[i].Position - result.Offsets[i-1].Position;
                        result.Offsets[i - 1].Distance = result.Length;
                        result.Offsets[i - 1].Length = segment.magnitude;
                        result.Offsets[i - 1].Rotation = Quaternion.LookRotation(segment.normalized);
                        result.Length += result.Offsets[i - 1].Length;
                    }

                    int lastOffsetIndex = offsetCount - 1;
                    result.Offsets[lastOffsetIndex].Distance = result.Length;
                    result.Offsets[lastOffsetIndex].Length = 0f;

                    // The final waypoint takes the node's own Rotation when the node has
                    // HasRotation, otherwise the last segment's heading. When source equals target
                    // there is one waypoint at startPosition with Length 0 and the node's
                    // Rotation.
                    if (result.Offsets[lastOffsetIndex].Node != -1 && Nodes[result.Offsets[lastOffsetIndex].Node].HasFlags(NodeFlags.HasRotation))
					{
                        result.Offsets[lastOffsetIndex].Rotation = Nodes[result.Offsets[lastOffsetIndex].Node].Rotation;
					}
					else if (lastOffsetIndex > 0)
					{
                        result.Offsets[lastOffsetIndex].Rotation = result.Offsets[lastOffsetIndex - 1].Rotation;
					}

                    return true;
                }

                // Expanded nodes are closed and never reconsidered.
                _openSet.Remove(x);
                _closedSet.Add(x);

                foreach (var y in Nodes[x].Connections)
                {
                    if (_closedSet.Contains(y) || (Nodes[y].Tags & tagsMask) == 0)
                        continue;

                    // Adding to the HashSet twice is harmless; the neighbour is relinked only when
                    // this route is strictly shorter than its best so far.
                    _openSet.Add(y);

                    var t = _gScore[x] + (Nodes[y].Position - Nodes[x].Position).magnitude;

                    float score;
                    if (_gScore.TryGetValue(y, out score) && t >= score)
                        continue;

                    _cameFrom[y] = x;

                    _gScore[y] = t;
                    _fScore[y] = t + (Nodes[targetIndex].Position - Nodes[y].Position).magnitude;
                }
            }

            return false;
        }

        #endregion

        #region UNITY_CALLBACKS
        /// <summary>
        /// Bakes this object's transform into the node data, turning positions and rotations
        /// authored relative to it into world space. It then resets the transform to identity so
        /// the data is not transformed again. Only each rotation's forward direction survives,
        /// rebuilt with world up.
        /// </summary>
        protected void ApplyAndResetTransform()
        {
            int nodeCount = Nodes.Count;
            for (int i = 0; i < nodeCount; ++i)
            {
                Nodes[i].Position = transform.TransformPoint(Nodes[i].Position);
                Nodes[i].Rotation = Quaternion.LookRotation(transform.TransformDirection(Nodes[i].Rotation * Vector3.forward));
            }

            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
        }

        public void Awake()
        {
            // The bake runs first so nodes merged below are already in world space.
            ApplyAndResetTransform();

            // A later instance merges its nodes into the existing one, moves its children under it
            // and destroys its own GameObject. SetParent removes each child from this transform,
            // so GetChild(0) keeps advancing until none are left.
            if (Instance != null)
            {
                Instance.AddNodes(Nodes);
                // Reparent children and destroy
                while (transform.childCount > 0)
                    transform.GetChild(0).SetParent(Instance.transform);

                transform.DetachChildren();

                Destroy(this.gameObject);
            }
            else
            {
                Instance = this;

                int nodeCount = Nodes.Count;
                var tagNames = UnitNavigationTagNames.Instance.Tags;
                var size = tagNames.Length;

                // The first instance builds the tag index, one list per named tag slot, so queries
                // can go by tag without scanning every node.
                _nodesByTag.Clear();
                for (int i = 0; i < size; ++i)
                {
                    int tag = 1 << i;
                    var nodesByTag = new List<int>();
                    _nodesByTag[tag] = nodesByTag;

                    for (int j = 0; j < nodeCount; ++j)
                    {
                        if ((Nodes[j].Tags & tag) != 0)
                        {
                            if (!nodesByTag.Contains(j))
                            {
                                nodesByTag.Add(j);
                            }
                        }
                    }
                }
            }
        }
        #endregion

    }
}
