/*
 * Base for singleton UI view models of type T. Awake publishes the component as the static
 * Instance and routes the assigned UIView's show and hide start and finish events to four abstract
 * handlers. Start then registers it as a binding source under its runtime type name and calls
 * OnStart.
 */
using Doozy.Engine.UI;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.Events;

public abstract class BaseViewModel<T> : BindableMonoBehaviour where T : Component
{
    protected static T _instance;

    public static T Instance
    {
        get { return _instance; }
    }

    public UIView View;

    protected virtual void Awake()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        T instance;
        // The cast yields null unless the subclass is itself a T, so Instance is only usable when
        // T names the concrete class. It is set before the View check, so it exists even when View
        // is missing.
        _instance = instance = (this as T);

        if (this.View == null)
        {
            Debug.LogErrorFormat("not found view in {0}", this.gameObject.name);
            return;
        }
        
        // Clearing first keeps repeated Awake runs from stacking duplicate handlers.
        this.View.ShowBehavior.OnFinished.Event.RemoveAllListeners();
        this.View.ShowBehavior.OnStart.Event.RemoveAllListeners();
        this.View.HideBehavior.OnFinished.Event.RemoveAllListeners();
        this.View.HideBehavior.OnStart.Event.RemoveAllListeners();
        this.View.ShowBehavior.OnStart.Event.AddListener(OnShowStart);
        this.View.ShowBehavior.OnFinished.Event.AddListener(OnShowFinished);
        this.View.HideBehavior.OnStart.Event.AddListener(OnHideStart);
        this.View.HideBehavior.OnFinished.Event.AddListener(OnHideFinished);
    }
    // Start is called before the first frame update
    protected virtual void Start()
    {
        BindingHelper.AddSource(this.GetType().Name, this);
        this.OnStart();
    }

    protected abstract void OnStart();

    protected abstract void OnShowStart();
    protected abstract void OnShowFinished();

    protected abstract void OnHideStart();
    protected abstract void OnHideFinished();
}
