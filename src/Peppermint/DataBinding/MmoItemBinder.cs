/*
 * Drives a character on an MMO map from a view model. Start finds the CharacterModelBox and
 * MmoPath, routes path arrival to a bindable command, and registers six bindings whose setters
 * load the model, teleport, follow another character or walk to a destination. Model loading and
 * follow-up run as coroutines, so their effects arrive frames after the setter runs. Teleporting
 * also teleports each view model in MmoManager's list whose Leader is this binder's view model.
 * Say shows a fading speech message, separate from the bindings.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Components.Mmo.Scripts;
using Components.Player.Scripts;
using DG.Tweening;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Pathfinding;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Assets.Scripts.视图;
using Debug = UnityEngine.Debug;

namespace Peppermint.DataBinding
{
    [Binder]
    [RequireComponent(typeof(CharacterModelBox))]
    [AddComponentMenu("Peppermint/Data Binding/Binder/UI/MmoItem Binder")]
    public class MmoItemBinder : MonoBehaviour
    {
        [HideInInspector]
        public CharacterModelBox ModelBox;

        private IDataContext dataContext;
        private List<IBinding> bindingList;
        [HideInInspector]
        public MmoPath MmoPath;

        /// <summary>
        /// Kept so a new Say can kill the running fade before starting another.
        /// </summary>
        private DG.Tweening.Tweener messageTweener;

        public Text MessageText;

        /// <summary>
        /// Set by FollowUpAsync; StartFollowUp clears its target when following stops.
        /// </summary>
        private AIDestinationSetter ai;

        public void Say(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // Killing first stops the old tween's onComplete from hiding the bubble under the new
            // message.
            messageTweener?.Kill();

            // The Text's parent is shown for the message and hidden again when the 3 second fade
            // to half alpha completes.
            MessageText.transform.parent.gameObject.SetActive(true);
            MessageText.text = message;
            var c = MessageText.color;
            c.a = 1;
            MessageText.color = c;

            messageTweener = MessageText.DOFade(0.5f, 3f);
            messageTweener.onComplete += () =>
            {
                MessageText.transform.parent.gameObject.SetActive(false);
                MessageText.text = "";
            };
        }

        public object ModelName
        {
            set
            {
                LoadModel(value);
            }
        }

        public object TeleportPosition
        {
            set
            {
                TeleportToPosition(value);
            }
        }

        Coroutine _followUpCoroutine;
        public MmoItemViewModelFollower FollowUpTarget
        {
            set
            {
                StartFollowUp(value);
            }
        }
        
        private void StartFollowUp(MmoItemViewModelFollower vf)
        {
            // Any running follow-up is stopped first, so only the latest target is pursued.
            if (_followUpCoroutine != null)
            {
                StopCoroutine(_followUpCoroutine);
            }

            // A null target ends following by clearing the pathing target, if one was created.
            if(vf == null)
            {
                if (ai != null)
                {
                    ai.target = null;
                }
                return;
            }
            
            _followUpCoroutine = StartCoroutine(FollowUpAsync(vf));
        }

        private IEnumerator FollowUpAsync(MmoItemViewModelFollower vf)
        {
            var vm = vf.ViewModel;
            // Waits until the leader's view model has a binder, because the leader's transform is
            // taken from it.
            yield return new WaitUntil(() =>vm.MyBinder != null);
            
            // The follower first jumps to the leader's position, then gets an AIDestinationSetter,
            // added if absent, aimed at the leader's transform.
            TeleportPosition = vm.MyBinder.transform.position;
            
            ai = this.gameObject.GetComponent<AIDestinationSetter>();
            if (ai == null)
            {
                ai = this.gameObject.AddComponent<AIDestinationSetter>();
            }

            ai.target = vm.MyBinder.transform;

            // A higher Order starts moving from further away; for example, Order 2 gives a
            // StartMoveDistance of 3.
            ai.StartMoveDistance = 1 + vf.Order;
            this.gameObject.GetComponent<MmoPath>().canMove = true;
        }

        private MmoItemViewModel _viewModel;

        public MmoItemViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                // A null is ignored, keeping the earlier view model; otherwise the view model gets
                // a back-reference to this binder.
                if (value == null)
                {
                    return;
                }

                _viewModel = value;
                _viewModel.MyBinder = this;
            }
        }

        private Vector3 _destination;

        public Vector3 Destination
        {
            get { return _destination; }
            set
            {
                _destination = value;
                SetDestination(value);
            }
        }

        private ICommand _onReachedTargetCommand;

        public ICommand OnReachedTargetCommand
        {
            get { return _onReachedTargetCommand; }
            set { _onReachedTargetCommand = value; }
        }

        void Start()
        {
            ModelBox = GetComponent<CharacterModelBox>();
            // If either component is missing, no bindings are made, so data never drives the
            // setters in this class.
            if (ModelBox == null)
            {
                Debug.LogError("Require CharacterModelBox Component", gameObject);
                return;
            }

            MmoPath = GetComponent<MmoPath>();
            if (MmoPath == null)
            {
                Debug.LogError("Require MmoPath Component", gameObject);
                return;
            }

            // An arrival reported by MmoPath runs the bound OnReachedTargetCommand, if one is set.
            MmoPath.OnTargetReachedAction = OnReachedTarget;

            CreateBinding();
        }

        private void OnDestroy()
        {
            BindingUtility.RemoveBinding(bindingList, dataContext);
        }

        public void OnReachedTarget()
        {
            OnReachedTargetCommand?.Execute();
        }

        private void CreateBinding()
        {
            bindingList = new List<IBinding>();

            var binding1 = new Binding("ModelName", this, "ModelName");
            var binding2 = new Binding("TeleportPosition", this, "TeleportPosition");
            var binding3 = new Binding("FollowUpTarget", this, "FollowUpTarget");
            var binding5 = new Binding("ViewModel", this, "ViewModel");
            var binding6 = new Binding("Destination", this, "Destination");
            var binding7 = new Binding("OnReachedTargetCommand", this, "OnReachedTargetCommand");
            bindingList.Add(binding1);
            bindingList.Add(binding2);
            bindingList.Add(binding3);
            bindingList.Add(binding5);
            bindingList.Add(binding6);
            bindingList.Add(binding7);

            BindingUtility.AddBinding(bindingList, transform, out dataContext);
        }

        private void LoadModel(object value)
        {
            if (value == null)
            {
                return;
            }

            var modelName = value.ToString();
            
            StartCoroutine(LoadModelAsync(modelName));
        }
        
        private IEnumerator LoadModelAsync(string modelName)
        {
            // The model is picked by matching Name in the ModelObject meta table; an unknown name
            // loads nothing.
            var modelMeta = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Name == modelName);
            if (modelMeta == null)
            {
                yield break;
            }
            
            // The model is instantiated under this transform at a far-off point and moved to local
            // zero only after the load succeeds; a failed load leaves ModelBox unchanged.
            var asyncHandler = Addressables.InstantiateAsync(modelMeta.ModelPrefab,
                new Vector3(9999f, 9999f, 9999f),
                Quaternion.identity,
                transform);
            
            yield return asyncHandler;
            
            if (asyncHandler.Status != UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
            {
                yield break;
            }
            
            var model = asyncHandler.Result;
            model.transform.localPosition = Vector3.zero;

            ModelBox.Model = model.GetComponent<CharacterModel>();
            ModelBox.Model.ModelMeta = modelMeta;
            
            if (modelMeta != null)
            {
                // The model faces 180 degrees plus the meta's RotationFix; for example, a fix of
                // 30 gives 210.
                ModelBox.Model.SetAngle(180 + modelMeta.RotationFix, true);
            }
            else
            {
                ModelBox.Model.SetAngle(180, true);
            }
        }

        private void TeleportToPosition(object value)
        {
            // This unboxes the value, so anything other than a boxed Vector3 throws
            // InvalidCastException.
            var v = (Vector3)value;
            MmoPath?.Teleport(v, true);

            // リーダーだったら、一緒に移動する
            if (ViewModel != null)
            {
                // Followers are matched by Leader equal to this view model; each is stopped before
                // its TeleportPosition is set to the same point.
                var followerFollowers = MmoManager.Instance.MmoViewModelList
                    .Where(p => p.Leader == ViewModel).ToList();

                foreach (var fff in followerFollowers)
                {
                    fff.MyBinder?.MmoPath?.StopMove();
                    fff.TeleportPosition = v;
                }
            }
        }

        private void SetDestination(Vector3 targetPosition)
        {
            // Vector3.zero is treated as no destination and leaves movement unchanged.
            if (targetPosition == Vector3.zero)
            {
                return;
            }

            // canMove is switched on for every new destination so the path is pursued.
            MmoPath.canMove = true;
            MmoPath.SetDestination(targetPosition);
        }
    }
}
