/*
 * Registers a binding source under a name, removing any source already bound to that name first,
 * so registering the same name again replaces the old source.
 */
using Peppermint.DataBinding;
using UnityEngine;
public static class BindingHelper
{
    public static void AddSource(string name, object source)
    {
        try
        {
            var bm = BindingManager.Instance.GetSource(name);
            if (bm != null)
            {
                BindingManager.Instance.RemoveSource(bm);
            }
            BindingManager.Instance.AddSource(source, name);
        }
        catch (System.Exception ex)
        {
            // Errors are logged with their message only and swallowed, so the source may be left
            // unregistered.
            Debug.LogErrorFormat("ADD SOURCE ERROR: {0}", ex.Message);
        }

    }
}
