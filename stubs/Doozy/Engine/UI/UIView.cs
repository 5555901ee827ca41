// Stand-in for Doozy's Doozy.Engine.UI.UIView and its show/hide behaviours (UI framework stand-in).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Doozy.Engine.UI
{
    public enum VisibilityState
    {
        Visible,
        NotVisible,
        Showing,
        Hiding
    }

    /// <summary>
    /// What a view does when it wakes: stay as it is, hide at once (no events), or show.
    /// </summary>
    public enum UIViewStartBehavior
    {
        DoNothing,
        Hide,
        PlayShowAnimation
    }

    public class UIAction
    {
        public UnityEvent Event = new UnityEvent();
    }

    /// <summary>
    /// Events of a show or a hide: OnStart when it begins, OnFinished when it is done.
    /// </summary>
    public class UIViewBehavior
    {
        public UIAction OnStart = new UIAction();
        public UIAction OnFinished = new UIAction();
    }

    /// <summary>
    /// A screen panel known by category and name. Views register when they wake (their object
    /// must be active then) and leave the registry when destroyed. There is no animation: Show
    /// raises ShowBehavior.OnStart then OnFinished at once, Hide likewise with HideBehavior.
    /// </summary>
    public class UIView : MonoBehaviour
    {
        public static readonly List<UIView> Database = new List<UIView>();

        public string ViewCategory = "";
        public string ViewName = "";
        public UIViewStartBehavior BehaviorAtStart = UIViewStartBehavior.DoNothing;

        public UIViewBehavior ShowBehavior = new UIViewBehavior();
        public UIViewBehavior HideBehavior = new UIViewBehavior();

        public VisibilityState Visibility { get; private set; } = VisibilityState.Visible;

        public RectTransform RectTransform
        {
            get { return transform as RectTransform; }
        }

        public bool IsVisible
        {
            get { return Visibility == VisibilityState.Visible; }
        }

        public bool IsHidden
        {
            get { return Visibility == VisibilityState.NotVisible; }
        }

        public bool IsShowing
        {
            get { return Visibility == VisibilityState.Showing; }
        }

        public bool IsHiding
        {
            get { return Visibility == VisibilityState.Hiding; }
        }

        /// <summary>
        /// Every registered view with that category and name.
        /// </summary>
        public static List<UIView> GetViews(string viewCategory, string viewName)
        {
            var result = new List<UIView>();
            foreach (var view in Database)
            {
                if (view != null && view.ViewCategory == viewCategory && view.ViewName == viewName)
                {
                    result.Add(view);
                }
            }
            return result;
        }

        public static void ShowView(string viewCategory, string viewName, bool instantAction = false)
        {
            foreach (var view in GetViews(viewCategory, viewName))
            {
                view.Show(instantAction);
            }
        }

        public static void HideView(string viewCategory, string viewName, bool instantAction = false)
        {
            foreach (var view in GetViews(viewCategory, viewName))
            {
                view.Hide(instantAction);
            }
        }

        /// <summary>
        /// Activates the object, then, unless already visible or showing, raises
        /// ShowBehavior.OnStart, becomes visible and raises ShowBehavior.OnFinished.
        /// </summary>
        public void Show(bool instantAction = false)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            if (Visibility == VisibilityState.Visible || Visibility == VisibilityState.Showing)
            {
                return;
            }

            Visibility = VisibilityState.Showing;
            ShowBehavior.OnStart.Event.Invoke();
            Visibility = VisibilityState.Visible;
            ShowBehavior.OnFinished.Event.Invoke();
        }

        /// <summary>
        /// Unless already hidden or hiding, raises HideBehavior.OnStart, becomes hidden and raises
        /// HideBehavior.OnFinished. The object stays active.
        /// </summary>
        public void Hide(bool instantAction = false)
        {
            if (Visibility == VisibilityState.NotVisible || Visibility == VisibilityState.Hiding)
            {
                return;
            }

            Visibility = VisibilityState.Hiding;
            HideBehavior.OnStart.Event.Invoke();
            Visibility = VisibilityState.NotVisible;
            HideBehavior.OnFinished.Event.Invoke();
        }

        private void Awake()
        {
            if (!Database.Exists(v => ReferenceEquals(v, this)))
            {
                Database.Add(this);
            }

            if (BehaviorAtStart != UIViewStartBehavior.DoNothing)
            {
                Visibility = VisibilityState.NotVisible;
            }
        }

        private void Start()
        {
            if (BehaviorAtStart == UIViewStartBehavior.PlayShowAnimation)
            {
                Show();
            }
        }

        private void OnDestroy()
        {
            // By reference: a destroyed UnityEngine.Object compares equal to any other destroyed one.
            Database.RemoveAll(v => ReferenceEquals(v, this));
        }
    }
}
