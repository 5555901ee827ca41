/*
 * Shows a multiple-choice quiz that arrives as a network sub-event while this component is
 * enabled. The event handler copies the NPC name, icon, question and up to four options into
 * bindable properties and a rebuilt ItemList, then shows the view. Each option's command leads to
 * OnClickItem, which sends the stored activityId with that option's flag and hides the view.
 * activityId is the only state shared between receiving a quiz and answering it.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using UnityEngine;

namespace Components.CommonUi.Scripts
{
    /// <summary>
    /// Multiple-choice quiz pushed by the server. Clicking an option sends the activity id and that
    /// option's flag.
    /// </summary>
    public class 视图_答题界面:BaseViewModel<视图_答题界面>
    {
        /// <summary>
        /// Written by each quiz event through TryReadDic's out parameter and read by every later
        /// click, so it always holds the most recent event's value.
        /// </summary>
        private byte activityId;
        
        public ObservableList<QuestionItemViewModel> ItemList { get; set; } =
            new ObservableList<QuestionItemViewModel>();
        
        /// <summary>
        /// One answer button; Flag tells the server which of parameter keys 101 to 104 the option
        /// came from.
        /// </summary>
        public class QuestionItemViewModel : BindableObject
        {
            private string _content;
            private QuestionFlag _flag;
            private ICommand _clickCommand;
            private bool _selected;

            public string Content
            {
                get => _content;
                set { SetProperty(ref _content, value); }
            }

            public QuestionFlag Flag
            {
                get => _flag;
                set { SetProperty(ref _flag, value); }
            }

            public ICommand ClickCommand
            {
                get => _clickCommand;
                set { SetProperty(ref _clickCommand, value); }
            }

            public bool Selected
            {
                get => _selected;
                set { SetProperty(ref _selected, value); }
            }
        }

        /// <summary>
        /// Listening is tied to the enabled state, so a disabled view receives no quiz events and
        /// cannot be opened by one.
        /// </summary>
        private void OnEnable()
        {
            NetworkFactory.AddSubEventListener(SubEventCode.On任务答题,On任务答题);
        }

        /// <summary>
        /// Removing the same handler here keeps registrations paired, so repeated enable and
        /// disable cycles do not stack handlers.
        /// </summary>
        private void OnDisable()
        {
            NetworkFactory.RemoveSubEventListener(SubEventCode.On任务答题,On任务答题);
        }

        private string _npcName;
        private string _npcSprite;
        
        /// <summary>
        /// Keys 1 to 4 are the activity id, model id, NPC name and question. Options come from keys
        /// 101 to 104.
        /// </summary>
        private void On任务答题(EventData response)
        {
            GameUtils.TryReadDic(response.Parameters, 1, out activityId);
            GameUtils.TryReadDic(response.Parameters, 2, out short modelId);
            GameUtils.TryReadDic(response.Parameters, 3, out string npcName);
            GameUtils.TryReadDic(response.Parameters, 4, out string question);
            
            // Assigned without checking TryReadDic's result, so a missing name key leaves whatever
            // value the out parameter received.
            NpcName = npcName;

            // If the model is missing, only a log line is written and the previous NPC icon stays.
            var firstOrDefault = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == modelId);
            if (firstOrDefault != null)
            {
                NpcSprite = firstOrDefault.IconPrefab;
            }
            else
            {
                Debug.LogFormat("没找到");
            }
            Question = question;

            // Cleared before any option is added, so buttons from an earlier quiz never mix with
            // the new ones.
            ItemList.Clear();
            
            // Each option key is optional, so between zero and four buttons appear, in key order.
            // Each click command captures its own vm.
            if (GameUtils.TryReadDic(response.Parameters, 101, out string q101))
            {
                var vm = new QuestionItemViewModel
                {
                    Content = q101,
                    Flag = QuestionFlag.Q101,
                };
                vm.ClickCommand = new DelegateCommand(() => OnClickItem(vm));
                ItemList.Add(vm);
            }
            if (GameUtils.TryReadDic(response.Parameters, 102, out string q102))
            {
                var vm = new QuestionItemViewModel
                {
                    Content = q102,
                    Flag = QuestionFlag.Q102,
                };
                vm.ClickCommand = new DelegateCommand(() => OnClickItem(vm));
                ItemList.Add(vm);
            }
            if (GameUtils.TryReadDic(response.Parameters, 103, out string q103))
            {
                var vm = new QuestionItemViewModel
                {
                    Content = q103,
                    Flag = QuestionFlag.Q103,
                };
                vm.ClickCommand = new DelegateCommand(() => OnClickItem(vm));
                ItemList.Add(vm);
            }
            if (GameUtils.TryReadDic(response.Parameters, 104, out string q104))
            {
                var vm = new QuestionItemViewModel
                {
                    Content = q104,
                    Flag = QuestionFlag.Q104,
                };
                vm.ClickCommand = new DelegateCommand(() => OnClickItem(vm));
                ItemList.Add(vm);
            }
            // Shown only after every property and option is set, so the view opens with the full
            // question in place.
            View.Show(true);
        }

        /// <summary>
        /// Sends once and hides. activityId comes from the latest quiz event, so a newer quiz would
        /// change what an older button reports.
        /// </summary>
        private void OnClickItem(QuestionItemViewModel vm)
        {
            // The payload order is activity id first, then the chosen option's flag.
            NetworkFactory.SendOperationEvent(OperationEventCode.任务答题, new object[]
            {
                activityId,
                vm.Flag
            });
            View.Hide(true);
        }

        /// <summary>
        /// Setters go through SetProperty so bound UI elements are told about each change.
        /// </summary>
        public string NpcName
        {
            get => _npcName;
            set { SetProperty(ref _npcName, value); }
        }

        public string NpcSprite
        {
            get => _npcSprite;
            set { SetProperty(ref _npcSprite, value); }
        }

        public string Question
        {
            get => _question;
            set { SetProperty(ref _question, value); }
        }

        private string _question;

        /// <summary>
        /// These lifecycle hooks are left empty; all content is filled by the quiz event rather
        /// than by showing the view.
        /// </summary>
        protected override void OnStart()
        {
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

        public static void Show(byte activityTypeId, int npcId, List<Dictionary<byte, object>> DicList)
        {
        }
    }
}
