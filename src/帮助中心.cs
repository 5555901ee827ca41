/*
 * Button component that passes its inspector-set Id to 视图_帮助中心.Show on each click; the listener is
 * added in Awake and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class 帮助中心 : MonoBehaviour
{
    public int Id;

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
        视图_帮助中心.Show(Id);
    }
}
