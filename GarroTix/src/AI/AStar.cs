using System.Collections;

namespace GarroTix.AI
{
    /// <summary>
    /// A state of an A* search: the step that led to it, its cost from the start and its estimate
    /// of the rest of the way to the goal.
    /// </summary>
    public class AStarNode
    {
        /// <summary>
        /// Ranks open nodes of equal total cost: the higher preference is expanded first.
        /// </summary>
        public double preference = 0;

        public AStarNode(AStarNode parent, double cost)
        {
            Parent = parent;
            Cost = cost;
        }

        public AStarNode Parent { get; set; }

        public AStarNode GoalNode { get; set; }

        /// <summary>
        /// Cost from the start to this node.
        /// </summary>
        public double Cost { get; set; }

        /// <summary>
        /// Estimated cost from this node to the goal, set by Calculate.
        /// </summary>
        public double GoalEstimate { get; set; }

        public double TotalCost
        {
            get { return Cost + GoalEstimate; }
        }

        public bool CheckInvisibleUnits { get; set; }

        public virtual bool IsSameState(AStarNode node)
        {
            return ReferenceEquals(this, node);
        }

        public virtual void Calculate()
        {
            GoalEstimate = 0;
        }

        public virtual void GetSuccessors(ArrayList successors)
        {
        }

        public virtual void PrintNodeInfo()
        {
        }
    }

    /// <summary>
    /// A* search: FindPath fills Solution with the cheapest path's nodes from start to goal
    /// inclusive, and leaves it empty when the goal cannot be reached.
    /// </summary>
    public class AStar
    {
        private readonly ArrayList solution = new ArrayList();

        public ArrayList Solution
        {
            get { return solution; }
        }

        public void FindPath(AStarNode start, AStarNode goal)
        {
            solution.Clear();
            ArrayList open = new ArrayList();
            ArrayList closed = new ArrayList();
            ArrayList successors = new ArrayList();

            start.Calculate();
            open.Add(start);
            while (open.Count > 0)
            {
                AStarNode node = TakeBest(open);
                if (node.IsSameState(goal))
                {
                    for (AStarNode n = node; n != null; n = n.Parent)
                        solution.Insert(0, n);
                    return;
                }
                closed.Add(node);

                node.GetSuccessors(successors);
                foreach (AStarNode successor in successors)
                {
                    successor.Calculate();
                    if (!Replaces(open, successor) || !Replaces(closed, successor))
                        continue;
                    open.Add(successor);
                }
            }
        }

        private static AStarNode TakeBest(ArrayList open)
        {
            int best = 0;
            for (int i = 1; i < open.Count; i++)
            {
                AStarNode node = (AStarNode)open[i];
                AStarNode bestNode = (AStarNode)open[best];
                if (node.TotalCost < bestNode.TotalCost ||
                    (node.TotalCost == bestNode.TotalCost && node.preference > bestNode.preference))
                    best = i;
            }
            AStarNode result = (AStarNode)open[best];
            open.RemoveAt(best);
            return result;
        }

        /// <summary>
        /// False when the list holds the same state at no higher cost; otherwise removes the
        /// costlier copy, if any.
        /// </summary>
        private static bool Replaces(ArrayList list, AStarNode node)
        {
            for (int i = 0; i < list.Count; i++)
            {
                AStarNode other = (AStarNode)list[i];
                if (node.IsSameState(other))
                {
                    if (other.Cost <= node.Cost)
                        return false;
                    list.RemoveAt(i);
                    return true;
                }
            }
            return true;
        }
    }
}
