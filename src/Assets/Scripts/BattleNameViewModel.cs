/*
 * Maintains a scene-wide list of battle name labels, each with a name, title, sprite, colors and
 * show flags, and pins each label's UI view to a world transform. Awake sets Instance and Start
 * registers the component as a binding source under its runtime type name. Bind adds an item and
 * BindMountPoint attaches the view made for it to the mount point with an offset. UnBind,
 * OnTargetEnable and OnTargetDisable locate items by the TargetTransform of their
 * WorldTargetBinder, and this component keeps its own Instance and list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets;
using Peppermint.DataBinding;
using UnityEngine;

namespace Assets.Scripts
{
    public class BattleNameViewModel : MonoBehaviour
    {
        /// <summary>
        /// Name and title each pair a show flag with text and a color; the Set methods turn the
        /// flag on and store both values, and the Hide methods turn only the flag off.
        /// </summary>
        public class ItemViewModel : BindableObject
        {
            private bool _showSprite;
            private bool _showName;
            private bool _showTitle;
            private string _sprite;
            private string _mmoName;
            private string _mmoTitle;
            private Color _nameColor;
            private Color _titleColor;

            /// <summary>
            /// Plain fields filled by BindMountPoint; they bypass SetProperty, so bound views get
            /// no change notice for them.
            /// </summary>
            private RectTransform _transform;
            private WorldTargetBinder _worldTargetBinder;

            public void SetTitle(string mmoTitle, Color color)
            {
                ShowTitle = true;
                MmoTitle = mmoTitle;
                TitleColor = color;
            }

            public void SetName(string mmoName, Color color)
            {
                ShowName = true;
                MmoName = mmoName;
                NameColor = color;
            }

            public void HideTitle()
            {
                ShowTitle = false;
            }

            public void HideName()
            {
                ShowName = false;
            }

            public bool ShowSprite
            {
                get => _showSprite;
                set => SetProperty(ref _showSprite, value);
            }

            public bool ShowName
            {
                get => _showName;
                set => SetProperty(ref _showName, value);
            }

            public bool ShowTitle
            {
                get => _showTitle;
                set => SetProperty(ref _showTitle, value);
            }

            public string Sprite
            {
                get => _sprite;
                set => SetProperty(ref _sprite, value);
            }

            public string MmoName
            {
                get => _mmoName;
                set => SetProperty(ref _mmoName, value);
            }

            public string MmoTitle
            {
                get => _mmoTitle;
                set => SetProperty(ref _mmoTitle, value);
            }

            public Color NameColor
            {
                get => _nameColor;
                set => SetProperty(ref _nameColor, value);
            }

            public Color TitleColor
            {
                get => _titleColor;
                set => SetProperty(ref _titleColor, value);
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

        /// <summary>
        /// The most recent Awake wins; while it is null no label can be bound and UnBind and the
        /// callbacks do nothing.
        /// </summary>
        public static BattleNameViewModel Instance;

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
        /// Pin executes inside StartCoroutine, before the first yield, so the view for newVm must
        /// exist as soon as Add returns; the returned item stays live and its setters update that
        /// view.
        /// </summary>
        public static ItemViewModel Bind(Transform mountPoint, Vector3 offset)
        {
            if (Instance == null)
            {
                Debug.LogErrorFormat("MmoNameViewModel not ready, pls check CreateMmoNameViewModel");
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
            // ToList takes a snapshot before anything is removed; items whose binder is still null
            // never match.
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
                // Transform is the RectTransform on the binder's own object, so this shows the
                // whole label view without touching its values.
                itemViewModel.Transform.gameObject.SetActive(true);
            }
        }

        public static void OnTargetDisable(Transform mountPoint)
        {
            if (Instance == null)
                return;
            var list = Instance.ViewModelList.Where(p => p.WorldTargetBinder != null && p.WorldTargetBinder.TargetTransform == mountPoint).ToList();
            foreach (var itemViewModel in list)
            {
                itemViewModel.Transform.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Started by Bind; everything before the yield runs at once, the rest at the end of the
        /// frame.
        /// </summary>
        private IEnumerator BindMountPoint(Transform mountPoint, ItemViewModel vm, Vector3 offset)
        {
            // The item's view, made when it was listed, follows the mount point from now on.
            vm.WorldTargetBinder = WorldTargetBinder.Pin(transform, vm, mountPoint, offset);
            // Cached so the enable and disable callbacks can reach the view's GameObject without a
            // lookup.
            vm.Transform = vm.WorldTargetBinder.GetComponent<RectTransform>();
            // The object takes MmoName as it is at the end of the frame, and a later SetName does
            // not rename it.
            yield return new WaitForEndOfFrame();

            vm.WorldTargetBinder.gameObject.name = vm.MmoName;
        }
    }
}
