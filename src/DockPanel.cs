/*
 * Holds inspector references to four UI views and a graph controller, and has no behaviour of its
 * own.
 */
using Doozy.Engine.Nody;
using UnityEngine;


public class DockPanel : MonoBehaviour
{
    public Doozy.Engine.UI.UIView UIView_P1;
    public Doozy.Engine.UI.UIView UIView_P2;
    public Doozy.Engine.UI.UIView UIView_B1;
    public Doozy.Engine.UI.UIView UIView_B2;
    public GraphController GraphController;
}
