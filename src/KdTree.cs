using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TeltaTro.RasterEngine.UI.ChartControl
{
    /// <summary>
    /// Two-dimensional tree that splits on X at even levels and on Y at odd levels. Each node keeps
    /// the cell of BoundingRect it covers, which nearest-point pruning uses.
    /// </summary>
    public class KdTree
    {
        /// <summary>
        /// root of the tree
        /// </summary>
        private Node _root;

        /// <summary>
        /// Gets whether the KD tree is empty
        /// </summary>
        public bool IsEmpty
        {
            // This walks nothing, because Count reads the count cached on the root node.
            get { return (Count == 0); }
        }

        /// <summary>
        /// Gets the count of items in the KD tree
        /// </summary>
        public int Count
        {
            // The count is kept on each node by Insert, so this is constant time. An empty tree
            // gives 0.
            get { return GetCount(_root); }
        }

        /// <summary>
        /// bounding rectangle, used as the base bounding rectangle for recursion
        /// </summary>
        public AxisAlignedRect BoundingRect { get; set; }

        /// <summary>
        /// Finds the <see cref="Point2D"/> nearest to the query point
        /// </summary>
        /// <param name="p">The query point</param>
        /// <returns>Nearest point to the query. Null if the tree is not initialized. returns the query point if it matches with the tree</returns>
        public Point2D Nearest(Point2D p)
        {
            // An empty tree has no nearest point, so this returns null instead of recursing with
            // no candidate.
            if (IsEmpty)
            {
                return null;
            }

            // The search starts with no best node, so the first node visited becomes the first
            // candidate.
            Node n = Nearest(_root, p, null);

            return n != null ? n.Point2D : null;
        }

        /// <summary>
        /// Checks for containment of query point in tree
        /// </summary>
        /// <param name="p">The query point to be checked for containment</param>
        /// <returns>True if the query point is in the tree, else false</returns>
        public bool Contains(Point2D p)
        {
            // A null root makes Find return null, so an empty tree always answers false.
            return Find(_root, p) != null;
        }

        /// <summary>
        /// Finds all the points in the tree that fall within the search rectangle
        /// </summary>
        /// <param name="rect">The search rectangle</param>
        /// <returns>All <see cref="Point2D"/> that fall within the rectangle</returns>
        public IEnumerable<Point2D> Range(AxisAlignedRect rect)
        {
            // Points are returned in breadth-first visit order, not sorted.
            Queue<Point2D> retPoints = new Queue<Point2D>();

            Queue<Node> queue = new Queue<Node>();

            // The root may be null. It is enqueued anyway and skipped by the null check, which
            // gives an empty result.
            queue.Enqueue(_root);

            while (queue.Count > 0)
            {
                Node node = queue.Dequeue();

                if (node != null)
                {
                    if (rect.Contains(node.Point2D))
                    {
                        retPoints.Enqueue(node.Point2D);
                    }

                    // Both children are always queued, with no pruning against rect, so every node
                    // is visited whatever the rectangle.
                    queue.Enqueue(node.LbTree);
                    queue.Enqueue(node.RtTree);

                }
            }

            return retPoints;
        }

        /// <summary>
        /// Gets the count of the nodes in the subtree
        /// </summary>
        /// <param name="node">The query node</param>
        /// <returns>The count of the whole subtree with the query node as its root</returns>
        private static int GetCount(Node node)
        {
            // A missing child counts as zero, which lets callers add both subtree counts without
            // null checks.
            if (node == null)
            {
                return 0;
            }

            return node.Count;
        }

        /// <summary>
        /// The Node structure that stores the <see cref="Point2D"/>
        /// </summary>
        private class Node
        {
            /// <summary>
            /// Holds the <see cref="Point2D"/>
            /// </summary>
            private Point2D _point2D;

            /// <summary>
            /// Part of the bounding rectangle
            /// </summary>
            private AxisAlignedRect _rect;

            /// <summary>
            /// The left branch, represents the left/bottom half-plane
            /// </summary>
            private Node _lb;

            /// <summary>
            /// The right branch, represents the right/top half-plane
            /// </summary>
            private Node _rt;

            /// <summary>
            /// The data held by the Node, passed as the object to the constructor
            /// </summary>
            private object _nodeData;

            /// <summary>
            /// Flag indicating if the level is even, stored for faster referral and will save the computation time for the other properties and functions
            /// </summary>
            private bool _isLevelEven = true;

            /// <summary>
            /// Holds the count for the Node as the tree root
            /// </summary>
            private int _nodeCount = 1;

            /// <summary>
            /// Initializes a new instance of the Node class
            /// </summary>
            /// <param name="pt"><see cref="Point2D"/> to be stored in the <see cref="Node"/></param>
            /// <param name="level">The tree level at which this is being inserted</param>
            /// <param name="rect">The bounding rectangle for tree division</param>
            /// <param name="nodeData">Any custom data that needs to be stored at the tree level</param>
            public Node(Point2D pt, int level, AxisAlignedRect rect, object nodeData = null)
            {
                Point2D = pt;
                Rect = rect;
                // Level parity picks the splitting axis: even levels compare X, odd levels compare
                // Y.
                IsLevelEven = (level % 2) == 0;
                _nodeData = nodeData;
            }

            /// <summary>
            /// Gets/sets the count of nodes. It can be set by tree structure implementing the division logic
            /// </summary>
            public int Count
            {
                get { return _nodeCount; }
                set { _nodeCount = value; }
            }

            /// <summary>
            /// Gets/sets the flag indicating whether the tree level is even
            /// </summary>
            public bool IsLevelEven
            {
                get { return _isLevelEven; }
                set { _isLevelEven = value; }
            }

            /// <summary>
            /// Gets the <see cref="Point2D"/> stored at this level
            /// </summary>
            public Point2D Point2D
            {
                get { return _point2D; }

                private set { _point2D = value; }
            }

            /// <summary>
            /// Gets the left subtree tree
            /// </summary>
            public Node LbTree
            {
                get { return _lb; }
                set { _lb = value; }
            }

            /// <summary>
            /// Gets the right subtree
            /// </summary>
            public Node RtTree
            {
                get { return _rt; }
                set { _rt = value; }
            }

            /// <summary>
            /// Gets/sets any custom data that needs to be stored with this data
            /// </summary>
            public object NodeData
            {
                get { return _nodeData; }
                set { _nodeData = value; }
            }

            /// <summary>
            /// Gets the associated bounding rectangle for the tree
            /// </summary>
            public AxisAlignedRect Rect
            {
                get { return _rect; }
                set { _rect = value; }
            }
        }

        /// <summary>
        /// Adds a node to the tree
        /// </summary>
        /// <param name="node">The node to be added to the tree</param>
        /// <param name="point">The <see cref="Point2D"/> to be inserted in the tree</param>
        /// <param name="level">The node level</param>
        /// <param name="axisAlignedRect">The boundary rectangle</param>
        /// <returns>The new root of the subtree</returns>
        private static Node Insert(Node node, Point2D point, int level, AxisAlignedRect axisAlignedRect)
        {
            // An empty slot takes the new point. The node is given the cell narrowed by the
            // parent, or BoundingRect at the root.
            if (null == node)
            {
                return new Node(point, level, axisAlignedRect);
            }

            int cmp;
            AxisAlignedRect rect;

            // The child cell is the current cell cut at the node's coordinate on this level's
            // axis. For example, cell (0,0)-(10,10) with node X=4 gives (0,0)-(4,10) on the left
            // and (4,0)-(10,10) on the right.
            double xMin = axisAlignedRect.XMin;
            double xMax = axisAlignedRect.XMax;
            double yMin = axisAlignedRect.YMin;
            double yMax = axisAlignedRect.YMax;

            if (node.IsLevelEven)
            {
                cmp = Point2D.X_ORDER.Compare(point, node.Point2D);
                if (cmp < 0)
                {
                    rect = new AxisAlignedRect(xMin, yMin, node.Point2D.X, yMax);
                }
                else
                {
                    rect = new AxisAlignedRect(node.Point2D.X, yMin, xMax, yMax);
                }
            }
            else
            {
                cmp = Point2D.Y_ORDER.Compare(point, node.Point2D);
                if (cmp < 0)
                {
                    rect = new AxisAlignedRect(xMin, yMin, xMax, node.Point2D.Y);
                }
                else
                {
                    rect = new AxisAlignedRect(xMin, node.Point2D.Y, xMax, yMax);
                }
            }

            // Smaller on the split axis goes left. Greater goes right.
            if (cmp < 0)
            {
                node.LbTree = Insert(node.LbTree, point, level + 1, rect);
            }
            else if (cmp > 0)
            {
                node.RtTree = Insert(node.RtTree, point, level + 1, rect);
            }
            else
            {
                // A tie on the split axis goes right only when the other coordinate differs. An
                // exact duplicate is dropped, so Count does not grow.
                if ((node.IsLevelEven && Point2D.Y_ORDER.Compare(point, node.Point2D) != 0) ||
                    (!node.IsLevelEven && Point2D.X_ORDER.Compare(point, node.Point2D) != 0))
                {
                    node.RtTree = Insert(node.RtTree, point, level + 1, rect);
                }
            }

            // The count is rebuilt on the way back up the recursion, so every node on the insert
            // path stays correct.
            node.Count = 1 + GetCount(node.LbTree) + GetCount(node.RtTree);

            return node;
        }

        /// <summary>
        /// Inserts the given <see cref="Point2D"/> into the tree
        /// </summary>
        /// <param name="point">The query point</param>
        public void Insert(Point2D point)
        {
            // A null point is ignored, which keeps null out of every node.
            if (point == null)
            {
                return;
            }

            // BoundingRect must be set before the first insert, because the node cells are cut
            // from it.
            _root = Insert(_root, point, 0, BoundingRect);
        }

        /// <summary>
        /// Find the tree node for the given <see cref="Point2D"/> starting from <see cref="_root"/>
        /// </summary>
        /// <param name="subTreeRoot">The subtree root</param>
        /// <param name="point">Point2D to be found in the tree</param>
        /// <returns>the node that has the query </returns>
        private static Node Find(Node subTreeRoot, Point2D point)
        {
            while (true)
            {
                if (subTreeRoot == null)
                {
                    return null;
                }

                // The descent follows the same axis rule as Insert, so it reaches the node where
                // an equal point would have been placed.
                int cmp = subTreeRoot.IsLevelEven ? Point2D.X_ORDER.Compare(point, subTreeRoot.Point2D) : Point2D.Y_ORDER.Compare(point, subTreeRoot.Point2D);

                if (cmp < 0)
                {
                    subTreeRoot = subTreeRoot.LbTree;
                }
                else if (cmp > 0)
                {
                    subTreeRoot = subTreeRoot.RtTree;
                }
                else
                {
                    // Both coordinates must match to count as found. A tie on the split axis alone
                    // goes right, as Insert does.
                    if ((subTreeRoot.IsLevelEven && Point2D.Y_ORDER.Compare(point, subTreeRoot.Point2D) == 0) ||
                        (!subTreeRoot.IsLevelEven && Point2D.X_ORDER.Compare(point, subTreeRoot.Point2D) == 0))
                    {
                        return subTreeRoot;
                    }

                    subTreeRoot = subTreeRoot.RtTree;
                }
            }
        }

        /// <summary>
        /// Recursive search for the nearest <see cref="Point2D"/> in the tree to the provided query point
        /// </summary>
        /// <param name="node">The subtree node</param>
        /// <param name="point">The query point</param>
        /// <param name="nearestNode">The nearest node</param>
        /// <returns>return the node that is nearest to the query point</returns>
        private Node Nearest(Node node, Point2D point, Node nearestNode)
        {
            if (node == null)
            {
                return nearestNode;
            }

            // Squared distances are compared throughout, which avoids square roots and keeps the
            // same order.
            double distSquared = point.DistanceSquaredTo(node.Point2D);
            double minDistSquared = double.PositiveInfinity;

            if (nearestNode != null)
            {
                minDistSquared = point.DistanceSquaredTo(nearestNode.Point2D);
            }

            // A strict less-than keeps the earlier candidate when two points are equally distant.
            if (distSquared < minDistSquared)
            {
                nearestNode = node;
            }

            // The near side is searched first, so the best distance is as small as possible before
            // the far side is considered.
            int cmp = node.IsLevelEven ? Point2D.X_ORDER.Compare(point, node.Point2D) : Point2D.Y_ORDER.Compare(point, node.Point2D);

            if (cmp < 0)
            {
                if (null == node.LbTree)
                {
                    nearestNode = Nearest(node.RtTree, point, nearestNode);
                }
                else
                {
                    nearestNode = Nearest(node.LbTree, point, nearestNode);
                }

                // The far side is visited only when the checked child's cell reaches within the
                // squared radius taken before this subtree was searched.
                if ((node.LbTree != null) && RectIntersectsCircle(node.LbTree.Rect, point, minDistSquared))
                {
                    nearestNode = Nearest(node.RtTree, point, nearestNode);
                }
            }
            else if (cmp > 0)
            {
                if (null == node.RtTree)
                {
                    nearestNode = Nearest(node.LbTree, point, nearestNode);
                }
                else
                {
                    nearestNode = Nearest(node.RtTree, point, nearestNode);
                }

                if ((node.RtTree != null) && RectIntersectsCircle(node.RtTree.Rect, point, minDistSquared))
                {
                    nearestNode = Nearest(node.LbTree, point, nearestNode);
                }
            }
            else
            {
                // On a tie on the split axis the query lies on the splitting line, so the nearest
                // point may be on either side, and both children are searched.
                nearestNode = Nearest(node.LbTree, point, nearestNode);
                nearestNode = Nearest(node.RtTree, point, nearestNode);
            }

            return nearestNode;
        }

        /// <summary>
        /// Check if the rectange intersects with circle
        /// </summary>
        /// <param name="aRect">The axis aligned rectangle to check</param>
        /// <param name="point">The query point</param>
        /// <param name="rSq">The radius squared</param>
        /// <returns>true if the query point is contained in the rectangle or the rectangle lies within the radius, else false</returns>
        private static bool RectIntersectsCircle(AxisAlignedRect aRect, Point2D point, double rSq)
        {
            // A cell that contains the point always passes. Otherwise it passes when its nearest
            // edge lies within the radius, and a distance equal to the radius counts.
            return aRect.Contains(point) || (aRect.DistanceSquaredTo(point) <= rSq);
        }
    }
}
