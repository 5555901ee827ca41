/*
 * Pins team-flag views above world objects, using the same static single-instance pattern as the
 * floating text. Bind adds an ItemViewModel to the observable list, and a coroutine pins its view
 * to the mount point and records the binder and its RectTransform. Unlike the text, entries have
 * no timer and leave the list only through UnBind. OnTargetEnable and OnTargetDisable show or hide
 * the pinned views of a given mount point.
 */
using DG.Tweening;
using Peppermint.DataBinding;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts
{
    public class TeamFlagViewModel : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake; before that every static method returns early, and Bind logs an error
        /// and returns null.
        /// </summary>
        public static TeamFlagViewModel Instance;

        public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>(); //临时块移除使用

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            // Registers under the key TeamFlagViewModel, the class name, so bindings find this
            // source by that string.
            BindingHelper.AddSource(GetType().Name, this);
        }

        /// <summary>
        /// 公共绑定（会自动切除）
        /// </summary>
        public static ItemViewModel Bind(Transform mountPoint, Vector3 offset)
        {
            if (Instance == null)
            {
                Debug.LogErrorFormat("TeamFlagViewModel not ready, pls check CreateMmoNameViewModel");
                return null;
            }
            var vm = new ItemViewModel();
            Instance.ViewModelList.Add(vm);
            // The coroutine runs up to its yield inside StartCoroutine, so WorldTargetBinder and
            // Transform are set by the time the entry is returned.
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
            // Entries whose binder has not been assigned yet are skipped.
            var list = Instance.ViewModelList.Where(p => p.WorldTargetBinder != null && p.WorldTargetBinder.TargetTransform == mountPoint).ToList();
            // Iterates a ToList snapshot so ViewModelList can be modified inside the loop.
            foreach (var vm in list)
            {
                Instance.ViewModelList.Remove(vm);
            }
        }
        public static void OnTargetEnable(Transform mountPoint)
        {
            if (Instance == null)
            {
                return;
            }
            var list = Instance.ViewModelList.Where(p => p.WorldTargetBinder != null && p.WorldTargetBinder.TargetTransform == mountPoint).ToList();
            foreach (var vm in list)
            {
                // Transform is the binder's RectTransform, so the whole pinned flag object is
                // re-activated after OnTargetDisable.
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
        /// Pins the flag's view to the mount point; nothing fades here, so a flag stays until
        /// UnBind removes it.
        /// </summary>
        private IEnumerator BindMountPoint(Transform mountPoint, ItemViewModel vm, Vector3 offset)
        {
            vm.WorldTargetBinder = WorldTargetBinder.Pin(transform, vm, mountPoint, offset);
            vm.Transform = vm.WorldTargetBinder.GetComponent<RectTransform>();
            // The end-of-frame wait is the coroutine's only suspension, and nothing runs after it.
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Per-flag state with no bound properties; it carries only the binder and its
        /// RectTransform, which the lookups and the enable/disable calls use.
        /// </summary>
        public class ItemViewModel : BindableObject
        {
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
