/*
 * Shows short-lived floating text over world objects. Bind adds an ItemViewModel to the observable
 * list, and a coroutine pins that entry's view to a mount point and records the view's
 * RectTransform, Text and WorldTargetBinder. After the current frame the text fades out and then
 * removes itself. Every static entry point goes through the single Instance set in Awake, so
 * before that each one does nothing, and Bind logs and returns null. UnBind, OnTargetEnable and
 * OnTargetDisable find entries by comparing each binder's TargetTransform with the given mount
 * point.
 */
using DG.Tweening;
using Peppermint.DataBinding;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class MmoTextViewModel : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it holds the most recently woken component; the static methods reach
        /// the list and the coroutine host only through it.
        /// </summary>
        public static MmoTextViewModel Instance;

        /// <summary>
        /// Holds one entry per live floating text; entries leave it through UnBind or when their
        /// fade completes.
        /// </summary>
        public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>(); //临时块移除使用

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            // Registers this component as a binding source under its class name, MmoTextViewModel,
            // so bindings look it up by that string; renaming the class changes the key.
            BindingHelper.AddSource(GetType().Name, this);
        }

        /// <summary>
        /// 公共绑定（会自动切除）
        /// </summary>
        public static ItemViewModel Bind(Transform mountPoint, Vector3 offset)
        {
            if (Instance == null)
            {
                Debug.LogErrorFormat("BattleUnitBarViewModel not ready, pls check BattleUnitBarViewModel");
                return null;
            }
            // Adding the entry makes its view; BindMountPoint hands the view's Text, Transform and
            // WorldTargetBinder to it.
            var vm = new ItemViewModel();
            Instance.ViewModelList.Add(vm);
            // StartCoroutine runs BindMountPoint synchronously up to its first yield, so the
            // binder, Transform and Text are already assigned when Bind returns the entry.
            Instance.StartCoroutine(Instance.BindMountPoint(mountPoint, vm, offset));
            return vm;
        }

        /// <summary>
        /// 公共解绑，不是必须调用，删除对象前会自动解绑
        /// </summary>
        public static void UnBind(Transform mountPoint)
        {
            if (Instance == null)
            {
                return;
            }
            // Entries whose WorldTargetBinder is still null are skipped, as in OnTargetEnable.
            var list = Instance.ViewModelList.Where(p => p.WorldTargetBinder != null && p.WorldTargetBinder.TargetTransform == mountPoint).ToList();
            // Removal runs over the ToList copy, because removing from ViewModelList while
            // enumerating a Where query over it would break the enumeration.
            foreach (var vm in list)
            {
                Instance.ViewModelList.Remove(vm);
            }
        }

        /// <summary>
        /// Re-activates the views of every entry pinned to mountPoint, undoing OnTargetDisable;
        /// entries without a binder are skipped.
        /// </summary>
        public static void OnTargetEnable(Transform mountPoint)
        {
            if (Instance == null)
            {
                return;
            }
            var list = Instance.ViewModelList.Where(p => p.WorldTargetBinder != null && p.WorldTargetBinder.TargetTransform == mountPoint).ToList();
            foreach (var vm in list)
            {
                vm.Transform.gameObject.SetActive(true);
            }
        }

        public static void OnTargetDisable(Transform mountPoint)
        {
            if (Instance == null)
            {
                return;
            }
            var list = Instance.ViewModelList.Where(p => p.WorldTargetBinder != null && p.WorldTargetBinder.TargetTransform == mountPoint).ToList();
            foreach (var vm in list)
            {
                vm.Transform.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 临时块绑定（一段时间后会自动切除）
        /// </summary>
        private IEnumerator BindMountPoint(Transform mountPoint, ItemViewModel vm, Vector3 offset)
        {
            // Pin receives this component's transform, the entry and the offset; the returned
            // binder's own GameObject carries the RectTransform and Text read below.
            vm.WorldTargetBinder = WorldTargetBinder.Pin(transform, vm, mountPoint, offset);
            vm.Transform = vm.WorldTargetBinder.GetComponent<RectTransform>();
            vm.Text = vm.WorldTargetBinder.GetComponent<Text>();
            // Waiting until the end of the frame lets the caller set the message before the fade
            // starts.
            yield return new WaitForEndOfFrame();
            // Fades alpha to 0 over 1.5 seconds, then destroys the Text object and drops the entry.
            vm.Text.DOFade(0, 1.5f).OnComplete(()=> {
                // Destroying the Text's GameObject removes the view; removing the entry afterwards
                // drops it from the list that UnBind and the enable/disable lookups search.
                Destroy(vm.Text.gameObject);
                ViewModelList.Remove(vm);
            });
        }

        /// <summary>
        /// Bindable state for one floating text: Message and MessageColor raise change
        /// notifications for the view, while Text, Transform and WorldTargetBinder are plain
        /// references to the view's components, filled in by BindMountPoint.
        /// </summary>
        public class ItemViewModel : BindableObject
        {
            private string _message;
            /// <summary>
            /// Sets text and colour together; each goes through SetProperty, so the bound view is
            /// notified of both.
            /// </summary>
            public void SetMessage(string message, Color color)
            {
                Message = message;
                MessageColor = color;
            }
            public string Message
            {
                get
                {
                    return _message;
                }
                set
                {
                    SetProperty(ref _message, value, nameof(Message));
                }
            }

            private Color _messageColor;
            public Color MessageColor
            {
                get
                {
                    return _messageColor;
                }
                set
                {
                    SetProperty(ref _messageColor, value, nameof(MessageColor));
                }
            }

            private Text _text;
            public Text Text
            {
                get
                {
                    return _text;
                }
                set
                {
                    _text = value;
                }
            }
            private RectTransform _transform;
            public RectTransform Transform
            {
                get
                {
                    return _transform;
                }
                set
                {
                    _transform = value;
                }
            }

            private WorldTargetBinder _worldTargetBinder;
            public WorldTargetBinder WorldTargetBinder
            {
                get
                {
                    return _worldTargetBinder;
                }
                set
                {
                    _worldTargetBinder = value;
                }
            }
        }
    }

}
