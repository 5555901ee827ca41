/*
 * Replaces every ordinary space in a TextMeshPro text with a non-breaking space whenever its
 * vertices are marked dirty.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using Text = UnityEngine.UI.Text;

public class NonBreakingSpaceTextMeshProComponent : MonoBehaviour
{

    public static readonly string no_breaking_space = "\u00A0";
    protected            TMP_Text text;

    private void Awake()
    {
        text = GetComponent<TMP_Text>();
        text.RegisterDirtyVerticesCallback(OnTextChange);
    }

    public void OnTextChange()
    {
        // Assigning text marks the vertices dirty again. The Contains check ends that second call,
        // which finds no spaces left.
        if (text.text.Contains(" ")) text.text = text.text.Replace(" ", no_breaking_space);
    }
}
