/*
 * Button component that, on click, shows every Doozy UIView registered under the inspector-set
 * category and view name; the listener is attached in Awake and removed on destroy.
 */
using Doozy.Engine.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UiViewLoader : MonoBehaviour
{
    public string CategoryName;
    public string ViewName;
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
        // If no view matches, the loop runs zero times and nothing is shown.
        var views = UIView.GetViews(CategoryName, ViewName);
        foreach (var view in views)
        {
            view.Show(true);
        }
    }
}
