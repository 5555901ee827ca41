/*
 * Replaces every ordinary space in a UI Text with a non-breaking space whenever its vertices are
 * marked dirty.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NonBreakingSpaceTextComponent : MonoBehaviour
{
    public static readonly string no_breaking_space = "\u00A0";
    protected            Text     text;

    private void Awake()
    {
        text = GetComponent<Text>();
        text.RegisterDirtyVerticesCallback(OnTextChange);
    }

    public void OnTextChange()
    {
        // Assigning text marks the vertices dirty again. The Contains check ends that second call,
        // which finds no spaces left.
        if (text.text.Contains(" ")) text.text = text.text.Replace(" ", no_breaking_space);
    }
}
