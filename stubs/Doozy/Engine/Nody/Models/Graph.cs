// Stand-in for Doozy's Nody Graph (UI framework stand-in).
using System.Collections.Generic;
using Doozy.Engine.UI;
using UnityEngine;

namespace Doozy.Engine.Nody.Models
{
    /// <summary>
    /// A graph of named nodes (an asset; Nodes and StartNode are filled from the catalog). One
    /// node is active at a time: going to a node hides the views of the node left that the new
    /// node does not show, then shows the new node's views.
    /// </summary>
    public class Graph : ScriptableObject
    {
        public List<Node> Nodes = new List<Node>();

        /// <summary>
        /// Name of the node entered when the graph starts; the first node when empty.
        /// </summary>
        public string StartNode = "";

        private readonly List<Node> _history = new List<Node>();

        public Node ActiveNode { get; private set; }

        public Node PreviousActiveNode { get; private set; }

        public Node GetNodeByName(string nodeName)
        {
            if (Nodes == null)
            {
                return null;
            }
            foreach (var node in Nodes)
            {
                if (node != null && node.Name == nodeName)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Forgets the active node and history.
        /// </summary>
        public void ResetState()
        {
            ActiveNode = null;
            PreviousActiveNode = null;
            _history.Clear();
        }

        /// <summary>
        /// Enters the start node (StartNode, or the first node).
        /// </summary>
        public void EnterStartNode()
        {
            var start = string.IsNullOrEmpty(StartNode) ? (Nodes != null && Nodes.Count > 0 ? Nodes[0] : null) : GetNodeByName(StartNode);
            if (start != null)
            {
                SetActiveNode(start);
            }
        }

        /// <summary>
        /// Returns false when the graph has no node with that name.
        /// </summary>
        public bool SetActiveNodeByName(string nodeName)
        {
            var node = GetNodeByName(nodeName);
            if (node == null)
            {
                return false;
            }
            SetActiveNode(node);
            return true;
        }

        public void SetActiveNode(Node node)
        {
            if (ActiveNode != null)
            {
                _history.Add(ActiveNode);
            }
            Enter(node);
        }

        /// <summary>
        /// Returns to the node active before the current one; false if there is none.
        /// </summary>
        public bool GoBack()
        {
            if (_history.Count == 0)
            {
                return false;
            }
            var node = _history[_history.Count - 1];
            _history.RemoveAt(_history.Count - 1);
            Enter(node);
            return true;
        }

        /// <summary>
        /// Follows the active node's GameEvents entry for the event; "Back" with no entry goes
        /// back. Returns whether the graph moved.
        /// </summary>
        public bool OnGameEvent(string eventName, bool isSystemEvent)
        {
            if (ActiveNode == null || eventName == null)
            {
                return false;
            }
            if (ActiveNode.GameEvents != null && ActiveNode.GameEvents.TryGetValue(eventName, out var target))
            {
                if (SetActiveNodeByName(target))
                {
                    return true;
                }
                Debug.LogWarningFormat("Graph {0}: node \"{1}\" named by event \"{2}\" not found", name, target, eventName);
                return false;
            }
            if (isSystemEvent && eventName == SystemGameEvent.Back.ToString())
            {
                return GoBack();
            }
            return false;
        }

        private void Enter(Node node)
        {
            var previous = ActiveNode;
            PreviousActiveNode = previous;
            ActiveNode = node;

            if (previous != null && previous.Views != null)
            {
                foreach (var view in previous.Views)
                {
                    if (view != null && !node.ShowsView(view.Category, view.Name))
                    {
                        UIView.HideView(view.Category, view.Name);
                    }
                }
            }

            if (node.Views != null)
            {
                foreach (var view in node.Views)
                {
                    if (view != null)
                    {
                        UIView.ShowView(view.Category, view.Name);
                    }
                }
            }
        }
    }
}
