/*
 * Keeps one scene-wide list of overhead label items (name, title, sprite, their colors and show
 * flags) and pins the UI view built for each item to a world transform. Awake publishes the
 * component as Instance and Start registers it as a binding source under its runtime type name, so
 * the static methods only act after Awake. Bind adds an item, then BindMountPoint finds the view
 * made for it and attaches it to the mount point. UnBind and the target callbacks find items again
 * through the TargetTransform of each item's WorldTargetBinder.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets;
using Peppermint.DataBinding;
using UnityEngine;

namespace Assets
{
    public class MmoNameViewModel : MonoBehaviour
    {
        /// <summary>
        /// Bindable state for one label; its public values go through SetProperty so bound views
        /// receive each change, while Transform and WorldTargetBinder are plain fields that
        /// BindMountPoint fills in.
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

            private RectTransform _transform;
            private WorldTargetBinder _worldTargetBinder;

            /// <summary>
            /// Turns the title on, then sets its text and color; HideTitle clears only the flag and
            /// leaves MmoTitle and TitleColor stored.
            /// </summary>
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

            /// <summary>
            /// The view's RectTransform, which OnTargetEnable and OnTargetDisable use to reach its
            /// GameObject; it is null until BindMountPoint sets it.
            /// </summary>
            public RectTransform Transform
            {
                get => _transform;
                set => _transform = value;
            }

            /// <summary>
            /// Its TargetTransform is the key that UnBind and the target callbacks match on.
            /// </summary>
            public WorldTargetBinder WorldTargetBinder
            {
                get => _worldTargetBinder;
                set => _worldTargetBinder = value;
            }
        }

        /// <summary>
        /// Set by the latest Awake; Bind logs an error and returns null while it is null, and the
        /// other static methods return early.
        /// </summary>
        public static MmoNameViewModel Instance;
        public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
        public Transform ChildContainer;

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            BindingHelper.AddSource(GetType().Name, this);
        }

        /// <summary>
        /// Returns the live item so the caller can fill it in. Unity runs the coroutine up to its
        /// first yield inside StartCoroutine, so Pin runs during this call and the view for newVm
        /// must already exist once Add returns.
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
            // Snapshot taken with ToList so removal does not alter the sequence being walked;
            // every item on this mount point goes, so binding a transform twice and unbinding once
            // drops both.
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
            // Toggles the view's GameObject rather than removing the item, so its values survive
            // the target being disabled and enabled again.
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
            var list = Instance.ViewModelList.Where(p => p.WorldTargetBinder != null && p.WorldTargetBinder.TargetTransform == mountPoint).ToList();
            foreach (var itemViewModel in list)
            {
                itemViewModel.Transform.gameObject.SetActive(false);
            }
        }

        private IEnumerator BindMountPoint(Transform mountPoint, ItemViewModel vm, Vector3 offset)
        {
            // The item's view, made when it was listed, follows the mount point from now on.
            vm.WorldTargetBinder = WorldTargetBinder.Pin(transform, vm, mountPoint, offset);
            vm.Transform = vm.WorldTargetBinder.GetComponent<RectTransform>();
            // The name is copied from MmoName once at the end of the frame, after the caller's
            // SetName, so later SetName calls do not rename the object.
            yield return new WaitForEndOfFrame();

            vm.WorldTargetBinder.gameObject.name = vm.MmoName;
        }
    }
}
