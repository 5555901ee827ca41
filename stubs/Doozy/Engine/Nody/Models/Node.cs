// Stand-in for Doozy's Nody Node (UI framework stand-in).
using System.Collections.Generic;
using Doozy.Engine.UI;

namespace Doozy.Engine.Nody.Models
{
    /// <summary>
    /// A named state of a UI graph. Entering it shows Views; GameEvents maps a game event name
    /// to the node the graph goes to when that event arrives while this node is active.
    /// </summary>
    public class Node
    {
        public string Name = "";
        public List<UIViewCategoryName> Views = new List<UIViewCategoryName>();
        public Dictionary<string, string> GameEvents = new Dictionary<string, string>();

        /// <summary>
        /// True for a node that exists, as `if (graph.GetNodeByName(name))` reads it.
        /// </summary>
        public static implicit operator bool(Node node)
        {
            return !ReferenceEquals(node, null);
        }

        internal bool ShowsView(string category, string name)
        {
            if (Views == null)
            {
                return false;
            }
            foreach (var view in Views)
            {
                if (view != null && view.Category == category && view.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
