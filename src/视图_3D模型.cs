/*
 * Renders 3D model previews for RawImageBinder targets. Each binder gets one ModelItemViewModel in
 * the bindable ViewModelList, which owns a stage Transform and Camera under this object. Add
 * reuses that entry, loads the model through Addressables and then lays every stage out along X.
 * The static API reaches everything through Instance, so this component must have awoken first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class 视图_3D模型 : BindableMonoBehaviour
{
    public static 视图_3D模型 Instance;

    public float Space = 10;
    public ObservableList<ModelItemViewModel> ViewModelList { get; } = new ObservableList<ModelItemViewModel>();

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        BindingHelper.AddSource(this.GetType().Name, this);
    }

    public static void AddModel(RawImageBinder rawModelLoader, ModelObject meta)
    {
        Instance.StartCoroutine(Instance.Add(rawModelLoader, meta));
    }

    /// <summary>
    /// Matches loaders by reference and only removes the list entry; an unknown loader is ignored,
    /// and the entry's model is not released here.
    /// </summary>
    public static void ReleaseModel(RawImageBinder rawModelLoader)
    {
        var viewModel = Instance.ViewModelList.FirstOrDefault(p => p.RawModelLoader == rawModelLoader);
        if (viewModel != null)
        {
            Instance.ViewModelList.Remove(viewModel);
        }
    }

    IEnumerator Add(RawImageBinder rawModelLoader, ModelObject meta)
    {
        // Nothing is created or loaded until 视图_更新进度.PatchReady is true.
        if (!视图_更新进度.PatchReady)
        {
            yield break;
        }

        var viewModel = ViewModelList.FirstOrDefault(p => p.RawModelLoader == rawModelLoader);
        if (viewModel == null)
        {
            viewModel = new ModelItemViewModel(rawModelLoader, meta);
            ViewModelList.Add(viewModel);
        }

        // Layout waits for the load to finish, and because positions follow list index, removals
        // shift later stages on the next Add.
        yield return Instance.StartCoroutine(viewModel.LoadModel(meta));


        // Spaces previews Space units apart by list index; e.g. with 10, index 2 sits at x=20.
        for (int i = 0; i < ViewModelList.Count; i++)
        {
            var viewModelItem = ViewModelList[i];
            var pos = new Vector3(i * Space, 0, 0);

            viewModelItem.Transform.localPosition = pos;
        }
    }


    /// <summary>
    /// 显示在3D场景中的模型的数据类实例
    /// </summary>
    public class ModelItemViewModel : BindableObject
    {
        public ModelObject Meta;
        public GameObject ModelGameObject;
        public RawImageBinder RawModelLoader;
        private bool _loading;
        private Camera _camera;
        private Transform _transform;

        /// <summary>
        /// Needs Instance set, since the stage is parented to its transform.
        /// </summary>
        public ModelItemViewModel(RawImageBinder rawModelLoader, ModelObject modelObject)
        {
            this.RawModelLoader = rawModelLoader;
            this.Meta = modelObject;
            // Each preview gets its own stage under the view, with a camera looking at the model.
            this.Transform = new GameObject(modelObject.Name).transform;
            this.Transform.SetParent(Instance.transform, false);
            this.Camera = new GameObject("Camera").AddComponent<Camera>();
            this.Camera.transform.SetParent(this.Transform, false);
        }

        public IEnumerator LoadModel(ModelObject modelObject)
        {
            // Serialises loads on one item so overlapping calls do not both instantiate a model.
            yield return EnterMmoWriteLock();
            // When a model with the same name is already loaded, it is kept and the lock is
            // released.
            if (this.Meta != null && this.Meta.Name == modelObject.Name && this.ModelGameObject != null)
            {
                ExitMmoWriteLock();
                yield break;
            }

            if (this.ModelGameObject != null)
            {
                Addressables.ReleaseInstance(ModelGameObject);
            }

            this.Meta = modelObject;

            yield return new WaitForEndOfFrame();

            this.Camera.clearFlags = CameraClearFlags.Skybox;
            // The camera stays off while the model loads and is turned back on only after a
            // successful load.
            this.Camera.gameObject.SetActive(false);
            // The model is spawned at 10000 on each axis under the stage, then moved to the
            // binder's ModelPosition in local space.
            AsyncOperationHandle<GameObject> asyncHandler =
                Addressables.InstantiateAsync(Meta.ModelPrefab,
                    new Vector3(10000, 10000, 10000), Quaternion.identity, this.Transform);
            yield return asyncHandler;
            if (asyncHandler.Status != AsyncOperationStatus.Succeeded)
            {
                ExitMmoWriteLock();
                yield break;
            }

            this.ModelGameObject = asyncHandler.Result;

            this.ModelGameObject.transform.localPosition = RawModelLoader.ModelPosition;

            this.Camera.gameObject.SetActive(true);
            var characterModelBox = this.ModelGameObject.GetComponent<CharacterModelBox>();
            if (characterModelBox != null)
            {
                // For example, a RotationFix of 15 turns the model to 195 degrees.
                characterModelBox.Model.SetAngle(180 + Meta.RotationFix, true);
            }

            ExitMmoWriteLock();
        }

        /// <summary>
        /// Releases the Addressables instance only; the stage and camera stay.
        /// </summary>
        public void ReleaseModel()
        {
            Addressables.ReleaseInstance(this.ModelGameObject);
        }

        public Camera Camera
        {
            get { return _camera; }
            set { this._camera = value; }
        }

        public Transform Transform
        {
            get { return _transform; }
            set { this._transform = value; }
        }

        /// <summary>
        /// A value of true means free: EnterMmoWriteLock waits a frame at a time while it is false
        /// and then claims it. Every exit path of LoadModel calls ExitMmoWriteLock, and a path that
        /// skipped it would stall later loads for good.
        /// </summary>
        private bool _isMmoEnumeratorLocked = true;

        private IEnumerator EnterMmoWriteLock()
        {
            while (!_isMmoEnumeratorLocked)
            {
                yield return new WaitForEndOfFrame();
            }

            _isMmoEnumeratorLocked = false;
        }

        private void ExitMmoWriteLock()
        {
            _isMmoEnumeratorLocked = true;
        }
    }
}
