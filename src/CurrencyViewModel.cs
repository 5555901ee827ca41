using Components.Events;
using Peppermint.DataBinding;
using UnityEngine;

/// <summary>
/// 货币视图模型绑定器
/// </summary>
public class CurrencyViewModel : BindableMonoBehaviour
{
    /// <summary>
    /// The last instance to run Awake becomes the static Instance.
    /// </summary>
    public static CurrencyViewModel Instance;
    /// <summary>
    /// 水晶
    /// </summary>
    private int _crystal;
    /// <summary>
    /// 水晶
    /// </summary>
    public int Crystal
    {
        get { return _crystal; }
        set { SetProperty(ref _crystal,value); }
    }

    /// <summary>
    /// 金币
    /// </summary>
    private int _gold;
    /// <summary>
    /// 金币
    /// </summary>
    public int Gold
    {
        get { return _gold; }
        set { SetProperty(ref _gold,value); }
    }

    void Awake()
    {
        Instance = this;
    }
    
    // Start is called before the first frame update
    void Start()
    {           
        // The binding source is registered under this fixed name, and bindings have to use exactly
        // the same string.
        BindingHelper.AddSource("CurrencyViewModel",this);
    }

    /// <summary>
    /// Both currencies are replaced, not added to, so each event must carry the full balances.
    /// </summary>
    public void OnCurrencyUpdated(CurrencyUpdated e)
    {
        Crystal = e.Crystal;
        Gold = e.Gold;
    }
}
