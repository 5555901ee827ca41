// Stand-in for Doozy's Nody GraphController (UI framework stand-in).
using System.Collections.Generic;
using Doozy.Engine.Nody.Models;
using UnityEngine;

namespace Doozy.Engine.Nody
{
    /// <summary>
    /// Runs a Graph under a name. Controllers join Database in Awake (so a controller must wake
    /// before code that looks it up in its own Awake) and leave it when destroyed. Start enters
    /// the graph's start node unless a node was already entered. Game events move the graph.
    /// </summary>
    public class GraphController : MonoBehaviour
    {
        public static readonly List<GraphController> Database = new List<GraphController>();

        public string ControllerName = "";
        public Graph Graph;

        public void GoToNodeByName(string nodeName)
        {
            if (Graph == null)
            {
                Debug.LogWarningFormat("GraphController {0} has no graph", ControllerName);
                return;
            }
            if (!Graph.SetActiveNodeByName(nodeName))
            {
                Debug.LogWarningFormat("GraphController {0}: node \"{1}\" not found", ControllerName, nodeName);
            }
        }

        public void GoToNode(Node node)
        {
            Graph?.SetActiveNode(node);
        }

        private void Awake()
        {
            if (!Database.Exists(c => ReferenceEquals(c, this)))
            {
                Database.Add(this);
            }

            // A graph asset may outlive the scene; each controller starts it afresh.
            Graph?.ResetState();
            Message.AddListener<GameEventMessage>(OnGameEvent);
        }

        private void Start()
        {
            if (Graph != null && Graph.ActiveNode == null)
            {
                Graph.EnterStartNode();
            }
        }

        private void OnDestroy()
        {
            Message.RemoveListener<GameEventMessage>(OnGameEvent);
            Database.RemoveAll(c => ReferenceEquals(c, this));
        }

        private void OnGameEvent(GameEventMessage message)
        {
            Graph?.OnGameEvent(message.EventName, message.IsSystemEvent);
        }
    }
}
