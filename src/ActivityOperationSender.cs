/*
 * Button component that, on click, finds the activity whose Name equals ActivityName and sends an
 * activity menu call with that activity's id and the inspector-set Code. A name with no match logs
 * an error instead.
 */
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ActivityOperationSender : MonoBehaviour
{
    public string ActivityName;

    /// <summary>
    /// Menu operation code, passed unchanged to InvokeActivityMenu alongside the activity id.
    /// </summary>
    public byte Code;

    private Button _button;

    // Use this for initialization
    private void Awake()
    {
        _button = GetComponent<Button>();
        if (_button == null)
        {
            return;
        }

        _button.onClick.AddListener(OnClick);
    }

    private void OnDestroy()
    {
        _button.onClick.RemoveAllListeners();
    }

    private void OnClick()
    {
        var meta = MetaTable<ActivityObject>.ItemList.FirstOrDefault(p => p.Name == ActivityName);
        if (meta != null)
        {
            Debug.LogFormat("send activity operation {0},{1}", ActivityName, Code);
            NetworkFactory.InvokeActivityMenu(meta.Id, Code);
        }
        else
        {
            Debug.LogErrorFormat("未找到活动:{0},{1}", ActivityName, Code);
        }
    }
}
