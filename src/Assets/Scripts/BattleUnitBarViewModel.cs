/*
 * Keeps a scene-wide list of HP and MP bar items and attaches the UI view built for each to a
 * world transform. Awake stores the component in Instance and Start registers it as a binding
 * source under its runtime type name. Bind adds an item, whose view BindMountPoint pins to the
 * mount point with an offset. UnBind removes every item pinned to a given transform, and the
 * enable and disable callbacks show or hide those items' views.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets;
using Peppermint.DataBinding;
using UnityEngine;

namespace Assets.Scripts
{
    public class BattleUnitBarViewModel : MonoBehaviour
    {
        /// <summary>
        /// Each bar pairs a visibility flag with a float value; SetHpBar and SetMpBar turn the bar
        /// on with the value, and the Hide methods clear only the flag and keep the value.
        /// </summary>
        public class ItemViewModel : BindableObject
        {
            private bool _showHpBar;
            private bool _showMpBar;
            private float _hpBar;
            private float _mpBar;
            private RectTransform _transform;
            private WorldTargetBinder _worldTargetBinder;

            public void SetHpBar(float v)
            {
                ShowHpBar = true;
                HpBar = v;
            }

            public void SetMpBar(float v)
            {
                ShowMpBar = true;
                MpBar = v;
            }

            public void HideHpBar()
            {
                ShowHpBar = false;
            }

            public void HideMpBar()
            {
                ShowMpBar = false;
            }


            public bool ShowHpBar
            {
                get => _showHpBar;
                set => SetProperty(ref _showHpBar, value);
            }

            public bool ShowMpBar
            {
                get => _showMpBar;
                set => SetProperty(ref _showMpBar, value);
            }

            /// <summary>
            /// Stored as given, with no range enforced here.
            /// </summary>
            public float HpBar
            {
                get => _hpBar;
                set => SetProperty(ref _hpBar, value);
            }

            public float MpBar
            {
                get => _mpBar;
                set => SetProperty(ref _mpBar, value);
            }

            public RectTransform Transform
            {
                get => _transform;
                set => _transform = value;
            }

            public WorldTargetBinder WorldTargetBinder
            {
                get => _worldTargetBinder;
                set => _worldTargetBinder = value;
            }
        }

        public static BattleUnitBarViewModel Instance;

        public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            BindingHelper.AddSource(GetType().Name, this);
        }

        /// <summary>
        /// Logs and returns null when Instance is unset; otherwise the item's view is pinned during
        /// this call, because the coroutine runs up to its first yield inside StartCoroutine.
        /// </summary>
        public static ItemViewModel Bind(Transform mountPoint, Vector3 offset)
        {
            if (Instance == null)
            {
                Debug.LogErrorFormat("BattleUnitBarViewModel not ready, pls check BattleUnitBarViewModel");
                return null;
            }

            var newVm = new ItemViewModel();
            Instance.ViewModelList.Add(newVm);
            Instance.StartCoroutine(Instance.BindMountPoint(mountPoint, newVm, offset));
            return newVm;
        }

        public static void UnBind(Transform mountPoint)
        {
            if (Instance == null)
                return;
            // Snapshot with ToList so items can be removed from ViewModelList while looping.
            var list = Instance.ViewModelList.Where(p => p.WorldTargetBinder != null && p.WorldTargetBinder.TargetTransform == mountPoint).ToList();
            foreach (var itemViewModel in list)
            {
                Instance.ViewModelList.Remove(itemViewModel);
            }
        }

        public static void OnTargetEnable(Transform mountPoint)
        {
            if (Instance == null)
                return;
            var list = Instance.ViewModelList.Where(p => p.WorldTargetBinder != null && p.WorldTargetBinder.TargetTransform == mountPoint).ToList();
            foreach (var itemViewModel in list)
            {
                itemViewModel.Transform.gameObject.SetActive(true);
            }
        }

        public static void OnTargetDisable(Transform mountPoint)
        {
            if (Instance == null)
                return;

            // Matches on the binder's TargetTransform, so items not yet pinned are left alone.
            var list = Instance.ViewModelList.Where(p => p.WorldTargetBinder != null && p.WorldTargetBinder.TargetTransform == mountPoint).ToList();
            foreach (var itemViewModel in list)
            {
                itemViewModel.Transform.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Pin searches this component's child views for the one whose DataContext source is vm.
        /// </summary>
        private IEnumerator BindMountPoint(Transform mountPoint, ItemViewModel vm, Vector3 offset)
        {
            // The item's view, made when it was listed, follows the mount point from now on.
            vm.WorldTargetBinder = WorldTargetBinder.Pin(transform, vm, mountPoint, offset);
            vm.Transform = vm.WorldTargetBinder.GetComponent<RectTransform>();
            yield return new WaitForEndOfFrame();
        }
    }
}
