/*
 * Button component that, on click, finds the activity whose Name equals ActivityName and sends an
 * open-activity operation event carrying its id. A name with no match only logs an error.
 */
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ActivityInvoker : MonoBehaviour
{
    public string ActivityName;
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
        // Matching is by display name, so the first record with that name is used.
        var meta = MetaTable<ActivityObject>.ItemList.FirstOrDefault(p => p.Name == ActivityName);
        if (meta != null)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.活动打开, meta.Id);
        }
        else
        {
            Debug.LogErrorFormat("未找到活动:{0}", ActivityName);
        }
    }
}
