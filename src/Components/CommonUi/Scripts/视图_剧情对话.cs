/*
 * Shows a story dialog that the server sends as sub-event 4100. The view stays subscribed only
 * while enabled. Task_Visit reads the event, stores the activity type and code, and passes the
 * dialog entries to ShowStoryDialog, which shows the view, queues the entries and displays the
 * first one. Each NextCommand moves the next queued entry into Content and IsSelf, which the
 * binding shows. Once the queue is empty, GoToEnd hides the view and sends operation event 3401
 * with the stored activity type and code.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Components.CommonUi.Scripts;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using Peppermint.DataBinding;
using UnityEngine;
using EventData = ExitGames.Client.Photon.EventData;

namespace Components.CommonUi.Scripts
{
    public class 视图_剧情对话 : BaseViewModel<视图_剧情对话>
    {
        private string _targetName;
        private string _selfName;
        private string _content;
        private bool _isSelf;
        /// <summary>
        /// Kept from the latest 4100 event so that GoToEnd can send the same activity type and code
        /// back with 3401.
        /// </summary>
        private byte _activityTypeId;
        private byte _code;

        private void OnEnable()
        {
            // OnDisable removes this same handler, so a disabled view gets no dialog events.
            NetworkFactory.AddSubEventListener((SubEventCode) 4100, Task_Visit);
        }

        private void OnDisable()
        {
            NetworkFactory.RemoveSubEventListener((SubEventCode) 4100, Task_Visit);
        }

        private void Task_Visit(EventData response)
        {
            // Keys 1 to 5 hold the activity type, model id, display name of the other speaker, the
            // list of dialog entries and a code. None of the TryReadDic results are checked.
            GameUtils.TryReadDic(response.Parameters, 1, out byte activityTypeId);
            GameUtils.TryReadDic(response.Parameters, 2, out short modelId);
            GameUtils.TryReadDic(response.Parameters, 3, out string mmoName);
            GameUtils.TryReadDic(response.Parameters, 4, out IList DicList);
            GameUtils.TryReadDic(response.Parameters, 5, out byte code);
            _activityTypeId = activityTypeId;
            _code = code;
            ShowStoryDialog(activityTypeId, modelId, mmoName, DicList);
        }

        /// <summary>
        /// Used as a first-in, first-out queue: ShowStoryDialog fills it in event order and
        /// ShowNext takes entries from index 0.
        /// </summary>
        private readonly List<StoryDialogItem> ItemList = new List<StoryDialogItem>();

        public string TargetName
        {
            get => _targetName;
            set { SetProperty(ref _targetName, value); }
        }

        public string SelfName
        {
            get => _selfName;
            set { SetProperty(ref _selfName, value); }
        }

        public string SelfSprite
        {
            get => _selfSprite;
            set { SetProperty(ref _selfSprite, value); }
        }

        public string TargetSprite
        {
            get => _targetSprite;
            set { SetProperty(ref _targetSprite, value); }
        }

        public string Content
        {
            get => _content;
            set { SetProperty(ref _content, value); }
        }

        public bool IsSelf
        {
            get => _isSelf;
            set { SetProperty(ref _isSelf, value); }
        }

        public ICommand GoEndCommand
        {
            get => _goEndCommand;
            set { SetProperty(ref _goEndCommand, value); }
        }

        public ICommand NextCommand
        {
            get => _nextCommand;
            set { SetProperty(ref _nextCommand, value); }
        }

        protected override void OnStart()
        {
            // The player's name and icon come from HeroManager once, at start. The other speaker's
            // name and icon are set for each dialog.
            SelfName = HeroManager.HeroName;
            SelfSprite = HeroManager.CharacterMeta.ModelMeta.IconPrefab;
            GoEndCommand = new DelegateCommand(()=>GoToEnd());
            NextCommand = new DelegateCommand(()=>ShowNext());
        }

        protected override void OnShowStart()
        {
            
        }

        protected override void OnShowFinished()
        {
            
        }

        protected override void OnHideStart()
        {
        }

        protected override void OnHideFinished()
        {
        }
        
        /// <summary>
        /// Hides the view and drops any unread entries before telling the server the dialog has
        /// ended. Reached from GoEndCommand or when ShowNext finds the queue empty.
        /// </summary>
        private void GoToEnd()
        {
            View.Hide(false);
            ItemList.Clear();
            NetworkFactory.SendOperationEvent((OperationEventCode)3401, new object[]
            {
                _activityTypeId,_code
            });
        }

        protected void ShowStoryDialog(byte activityTypeId,
            short modelId, string mmoName, IList DicList)
        {
            View.Show(false);
            _activityTypeId = activityTypeId;
            // Clearing first means entries left over from an earlier dialog never mix into this
            // one.
            ItemList.Clear();
            // The foreach casts each element to Dictionary<byte, object>, so an element of any
            // other type throws InvalidCastException. In each entry, key 1 becomes the line's
            // Content and key 2 says whether the player speaks it.
            foreach (Dictionary<byte, object> dic in DicList)
            {
                GameUtils.TryReadDic(dic, 1, out string icon);
                GameUtils.TryReadDic(dic, 2, out bool isSelf);
                var storyDialogItem = new StoryDialogItem
                {
                    Content = icon,
                    IsSelf = isSelf,
                };
                ItemList.Add(storyDialogItem);
            }

            TargetName = mmoName;
            // Linear search of the ModelObject meta table. If no model matches, TargetSprite keeps
            // the icon from the previous dialog.
            var firstOrDefault = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == modelId);
            if (firstOrDefault != null)
            {
                TargetSprite = firstOrDefault.IconPrefab;
            }
            // Shows the first line at once. If the event had no entries, this goes straight to
            // GoToEnd and the dialog closes as soon as it opens.
            ShowNext();
        }

        private void ShowNext()
        {
            // For example, with three entries, the call from ShowStoryDialog and two NextCommand
            // calls show all three, and the next NextCommand ends the dialog.
            if (ItemList.Count == 0)
            {
                GoToEnd();
            }
            else
            {
                var storyDialogItem = ItemList[0];
            ItemList.Remove(storyDialogItem);
            Content = storyDialogItem.Content;
            IsSelf = storyDialogItem.IsSelf;
            }
            
        }

        private string _selfSprite;
        private string _targetSprite;
        private ICommand _goEndCommand;
        private ICommand _nextCommand;
    }
}
