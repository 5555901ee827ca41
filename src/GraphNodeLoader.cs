/*
 * Switches Nody graph controllers to a named node, either from a button click using inspector-set
 * names or through the static LoadNode. Both paths first return every other controller to its
 * "default" node and then look up the target controller. They skip the jump if that node is
 * already active, and play the page-open sound only when Level3_IPL.Instance reports Ready.
 */
using System.Linq;
using Components.IPL.Scripts;
using Doozy.Engine;
using Doozy.Engine.Nody;
using Doozy.Engine.Soundy;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class GraphNodeLoader : MonoBehaviour
{
    public string ControllerName;
    public string NodeName;
    private Button _button;

    private void Awake()
    {
        this._button = GetComponent<Button>();
        if (_button == null)
        {
            Debug.LogErrorFormat("帮助中心 按钮不存在 {0}", this.gameObject.name);
            return;
        }

        this._button.onClick.AddListener(this.OnClick);
    }

    private void OnDestroy()
    {
        this._button.onClick.RemoveAllListeners();
    }

    private void OnClick()
    {
        // Other graphs are reset even when the target controller turns out to be missing below.
        ResetAllGraph(ControllerName);

        var controller = GraphController.Database.FirstOrDefault(p => p.ControllerName == ControllerName);
        if (controller == null)
        {
            Debug.LogFormat("not found graph controller for {0},{1},{2}", ControllerName, NodeName,
                this.gameObject.name);
            return;
        }

        // Returning here avoids re-entering the active node and replaying the sound on repeated
        // clicks.
        if (controller.Graph.ActiveNode != null && controller.Graph.ActiveNode.Name == NodeName)
        {
            return;
        }

        // The lookup result is used as a truth test, so a name not in the graph takes the error
        // branch instead of calling GoToNodeByName.
        if (controller.Graph.GetNodeByName(NodeName))
        {
            controller.GoToNodeByName(NodeName);
            if (Level3_IPL.Instance.Ready)
            {
                SoundyManager.Play("音效", "打开页面");
            }
        }
        else
        {
            Debug.LogErrorFormat("not found graph node for {0},{1},{2}", ControllerName, NodeName, this.gameObject.name);
        }
    }

    /// <summary>
    /// Same sequence as OnClick but callable without a button; with no node name it targets
    /// "default".
    /// </summary>
    public static void LoadNode(string controllerName, string nodeName = "default")
    {
        ResetAllGraph(controllerName);
        var controller = GraphController.Database.FirstOrDefault(p => p.ControllerName == controllerName);
        if (controller == null)
        {
            Debug.LogFormat("not found graph controller for {0},{1}", controllerName, nodeName);
            return;
        }

        if (controller.Graph.ActiveNode != null && controller.Graph.ActiveNode.Name == nodeName)
        {
            return;
        }

        if (controller.Graph.GetNodeByName(nodeName))
        {
            controller.GoToNodeByName(nodeName);
            if (Level3_IPL.Instance.Ready)
            {
                SoundyManager.Play("音效", "打开页面");
            }
        }
        else
        {
            Debug.LogErrorFormat("not found graph node for {0},{1}", controllerName, nodeName);
        }
    }

    /// <summary>
    /// A "Dock" argument resets nothing. Otherwise, e.g. with "Level3", every other controller
    /// whose active node exists and is not "default" is sent to "default", while Level3 itself and
    /// controllers with no active node are left alone.
    /// </summary>
    public static void ResetAllGraph(string graphName)
    {
        if (graphName == "Dock")
        {
            return;
        }

        foreach (var controller in GraphController.Database)
        {
            if (controller.ControllerName == graphName)
            {
                continue;
            }

            if (controller.Graph.ActiveNode == null)
            {
                continue;
            }

            if (controller.Graph.ActiveNode.Name == "default")
            {
                continue;
            }

            controller.GoToNodeByName("default");
        }
    }
}
