/*
 * Keeps the bindable state of a teammate on the map who follows a leader: name, title, visibility
 * and positions. The constructor fills in the labels and turns on the name and title display.
 * MyBinder is assigned later, and StartFollowUp can run only once both this binder and the
 * leader's binder exist. Hide and Show keep HideAll in step with the GameObject's active state
 * whenever a binder is present.
 */
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;
using Pathfinding;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;

namespace Assets.Scripts.视图
{
    /// <summary>
    /// 队友mmo在地图界面的视图
    /// </summary>
    public class TeamMemberViewModel : BindableObject
    {
        public ModelObject Meta;
        public MmoItemViewModel LeaderVm;
        public TeamItemBinder MyBinder { get;  set; }
        public int Order;
        public ObjectId Id;

        public TeamMemberViewModel(ObjectId id, MmoItemViewModel leaderVm, int order, string modelName, string mmoName, string mmoTitle)
        {
            this.LeaderVm = leaderVm;
            ModelName = modelName;
            MmoName = mmoName;
            ShowName = true;
            ShowTitle = true;
            this.Order = (int)order;
            MmoTitle = mmoTitle;
            this.Id = id;
        }

        /// <summary>
        /// Moves the member to the leader's current position, then adds a pathfinding destination
        /// setter aimed at the leader's transform. StartMoveDistance is 1 plus Order, so Order 0
        /// gives 1 and Order 2 gives 3, keeping later members further back. Each call adds another
        /// component to the same GameObject.
        /// </summary>
        public void StartFollowUp()
        {
            TeleportPosition = this.LeaderVm.MyBinder.transform.position;
            var component = MyBinder.gameObject.AddComponent<AIDestinationSetter>();
            component.target = LeaderVm.MyBinder.transform;
            component.StartMoveDistance = 1 + Order;
        }
        private string _mmoName;

        public string MmoName
        {
            get { return _mmoName; }
            set { SetProperty(ref _mmoName, value); }
        }

        private string _mmoTitle;

        public string MmoTitle
        {
            get { return _mmoTitle; }
            set { SetProperty(ref _mmoTitle, value); }
        }

        private string _modelName;

        public string ModelName
        {
            get { return _modelName; }
            set { SetProperty(ref _modelName, value); }
        }

        private Vector3 _teleportPosition;

        public Vector3 TeleportPosition
        {
            get { return _teleportPosition; }
            set { SetProperty(ref _teleportPosition, value); }
        }

        private Vector3 _destination;

        public Vector3 Destination
        {
            get { return _destination; }
            set { SetProperty(ref _destination, value); }
        }

        private bool _showTitle;

        public bool ShowTitle
        {
            get { return _showTitle; }
            set { SetProperty(ref _showTitle, value); }
        }

        private bool _showName;

        public bool ShowName
        {
            get { return _showName; }
            set { SetProperty(ref _showName, value); }
        }

        private bool _hideAll;

        public bool HideAll
        {
            get { return _hideAll; }
            set { SetProperty(ref _hideAll, value); }
        }

        public void Hide()
        {
            Debug.LogFormat("hide "+MmoName);
            this.HideAll = true;
            // When no binder is attached yet, only HideAll changes.
            if (this.MyBinder != null)
            {
                this.MyBinder.gameObject.SetActive(false);
            }
        }

        public void Show()
        {
            Debug.LogFormat("show "+MmoName);
            this.HideAll = false;
            if (this.MyBinder != null)
            {
                this.MyBinder.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// True once MyBinder has been assigned, which StartFollowUp requires before it runs.
        /// </summary>
        public bool IsBinderReady()
        {
            if (MyBinder == null)
            {
                return false;
            }
            return true;
        }

        private ICommand _onReachedTargetCommand;

        public ICommand OnReachedTargetCommand
        {
            get { return _onReachedTargetCommand; }
            set { SetProperty(ref _onReachedTargetCommand, value); }
        }
    }
}
