/*
 * Drives the character creation screen: Start registers a network response listener, creates the
 * bindable commands, publishes this object as a binding source and fills ViewModelList with one
 * item per CharacterObject from the meta table, then selects the first. Selecting an item, whether
 * by click, next/previous, race or gender, copies that character's texts into bound properties. It
 * also replaces the preview model in ModelContainer with an asynchronously instantiated prefab.
 * Creating sends the chosen character id and player name to the server and disables CreateButton
 * until a failure response enables it again. OnDestroy removes the listener Start added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Components.IPL.Scripts;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace Components.Player.Scripts
{
    public class CreateCharacterViewModel : BindableMonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so if several instances exist it refers to whichever awoke last.
        /// </summary>
        public static CreateCharacterViewModel Instance;
        public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
        /// <summary>
        /// The selected item; the next and previous commands locate it in ViewModelList to step
        /// from it. It stays null while the meta table is empty.
        /// </summary>
        ItemViewModel currentVm;

        public Button CreateButton;

        public Transform ModelContainer;
        GameObject currentModel;
        /// <summary>
        /// Counts model loads started by OnClickItem, and each completion compares its own number
        /// against it. E.g. selecting A then B starts loads 1 and 2; if A's finishes last, 1 != 2
        /// and its model is destroyed.
        /// </summary>
        int modelLoads;
        
        /// <summary>
        /// CurrentRace and CurrentGender hold the selected character's race and gender, and act as
        /// the fixed half of the pair when OnClickGender or OnClickRace search for a matching item.
        /// </summary>
        public RaceTypeCode CurrentRace
        {
            get => _currentRace;
            set => SetProperty(ref _currentRace, value);
        }

        private RaceTypeCode _currentRace = RaceTypeCode.Dwarfren;
        
        public GenderTypeCode CurrentGender
        {
            get => _currentGender;
            set => SetProperty(ref _currentGender, value);
        }
        
        private GenderTypeCode _currentGender = GenderTypeCode.Man;
        
        private string _characterName;

        public string CharacterName
        {
            get => _characterName;
            set => SetProperty(ref _characterName, value);
        }

        private string _characterDesc;

        public string CharacterDesc
        {
            get => _characterDesc;
            set => SetProperty(ref _characterDesc, value);
        }


        private GenderTypeCode _gender;

        public GenderTypeCode Gender
        {
            get => _gender;
            set
            {
                SetProperty(ref _gender, value);
            }
        }


        private RaceTypeCode _race;

        public RaceTypeCode Race
        {
            get => _race;
            set
            {
                SetProperty(ref _race, value);
            }
        }
        
        private string _playerName;

        public string PlayerName
        {
            get => _playerName;
            set => SetProperty(ref _playerName, value);
        }

        private string _raceDesc1;

        public string RaceDesc1
        {
            get => _raceDesc1;
            set => SetProperty(ref _raceDesc1, value);
        }

        private string _raceDesc2;

        public string RaceDesc2
        {
            get => _raceDesc2;
            set => SetProperty(ref _raceDesc2, value);
        } 
        private string _raceDesc3;

        public string RaceDesc3
        {
            get => _raceDesc3;
            set => SetProperty(ref _raceDesc3, value);
        }

        private string _raceDesc4;

        public string RaceDesc4
        {
            get => _raceDesc4;
            set => SetProperty(ref _raceDesc4, value);
        }

        
        private string _spell1Name;

        public string Spell1Name
        {
            get => _spell1Name;
            set => SetProperty(ref _spell1Name, value);
        }

        private string _spell1Desc;

        public string Spell1Desc
        {
            get => _spell1Desc;
            set => SetProperty(ref _spell1Desc, value);
        }

        private string _spell2Name;

        public string Spell2Name
        {
            get => _spell2Name;
            set => SetProperty(ref _spell2Name, value);
        }

        private string _spell2Desc;

        public string Spell2Desc
        {
            get => _spell2Desc;
            set => SetProperty(ref _spell2Desc, value);
        }

        private byte skillId;
        /// <summary>
        /// Id from the selected character's meta row, sent with the create request; it stays 0
        /// until an item is selected.
        /// </summary>
        private byte characterId;

        /// <summary>
        /// One selectable entry per CharacterObject; the constructor copies the name and icon
        /// prefab value once, so later changes to the meta do not update Name or Sprite.
        /// </summary>
        public class ItemViewModel : BindableObject
        {
            public CharacterObject Meta { get; set; }

            public ItemViewModel(CharacterObject meta)
            {
                Meta = meta;
                Name = Meta.CharacterName;
                Sprite = Meta.ModelMeta.IconPrefab;
            }
            private bool _selected;

            public bool Selected
            {
                get => _selected;
                set => SetProperty(ref _selected, value);
            }

            private ICommand _clickCommand;

            public ICommand ClickCommand
            {
                get => _clickCommand;
                set => SetProperty(ref _clickCommand, value);
            }

            private string _sprite;

            public string Sprite
            {
                get => _sprite;
                set => SetProperty(ref _sprite, value);
            }

            private string _name;

            public string Name
            {
                get => _name;
                set => SetProperty(ref _name, value);
            }
        }

        private void Awake()
        {
            Instance = this;
        }

        // Start is called before the first frame update

        void Start()
        {
            // OnDestroy removes this same handler, so the two calls must stay paired.
            NetworkFactory.AddResponseListener(OperationCode.CreatePlayer,OnCreatePlayerResponse);
            BackHomeCommand = new DelegateCommand(OnClickBackHome);
            LastCommand = new DelegateCommand(OnClickLastCommand);
            NextCommand = new DelegateCommand(OnClickNextCommand);
            Race1Command=new DelegateCommand(()=>OnClickRace(RaceTypeCode.Elf));
            Race2Command=new DelegateCommand(()=>OnClickRace(RaceTypeCode.Dwarfren));
            Sex1Command=new DelegateCommand(()=>OnClickGender(GenderTypeCode.Man));
            Sex2Command=new DelegateCommand(()=>OnClickGender(GenderTypeCode.WoMan));
           
            // The commands are assigned first, so they are already in place when this object is
            // added as a binding source.
            BindingHelper.AddSource(nameof(CreateCharacterViewModel), this);
            // Init reads MetaTable<CharacterObject>.ItemList, so that table must already be loaded
            // when Start runs.
            Init();
        }
        private void OnDestroy()
        {
            NetworkFactory.RemoveResponseListener(OperationCode.CreatePlayer,OnCreatePlayerResponse);
        }

        public void LoadCsv()
        {
            // The coroutine runs on this component, so it stops if this object is destroyed or
            // deactivated.
            StartCoroutine(CSVManager.Instance.LoadAllCsv());
        }
        
        /// <summary>
        /// Rebuilds the list from the meta table, re-enables CreateButton and selects the first
        /// entry. With an empty table FirstOrDefault returns null and OnClickItem returns without
        /// selecting anything.
        /// </summary>
        public void Init()
        {
            ViewModelList.Clear();
            foreach (var p in MetaTable<CharacterObject>.ItemList)
            {
                var vm = new ItemViewModel(p);
                // vm is declared inside the loop, so each closure captures its own item rather
                // than the last one.
                vm.ClickCommand = new DelegateCommand(() =>
                {
                    OnClickItem(vm);
                });
                ViewModelList.Add(vm);
            }

            CreateButton.enabled = true;
            CreateButton.interactable = true;
            var item=ViewModelList.FirstOrDefault();
            OnClickItem(item);
        }

        /// <summary>
        /// Makes vm the only selected item, copies its meta texts into bound properties and starts
        /// loading its model. Null input, from an empty list or an unmatched race/gender pair,
        /// leaves the current selection and model unchanged.
        /// </summary>
        void OnClickItem(ItemViewModel vm)
        {
            if (vm == null) return;
            currentVm = vm;
            CurrentGender = vm.Meta.Gender;
            CurrentRace = vm.Meta.Race;
            Race = vm.Meta.Race;
            foreach (var p in ViewModelList)
            {
                p.Selected = false;
            }

            vm.Selected = true;
            characterId = vm.Meta.Id;
            CharacterName = vm.Meta.CharacterName;
            CharacterDesc = vm.Meta.Desc;
            // Each skill is shown with its Level1 text as the description.
            Spell1Name = vm.Meta.Skill1.Name;
            Spell1Desc = vm.Meta.Skill1.Level1;
            Spell2Name = vm.Meta.Skill2.Name;
            Spell2Desc = vm.Meta.Skill2.Level1;
            RaceDesc1 = vm.Meta.RaceDesc1;
            RaceDesc2 = vm.Meta.RaceDesc2;
            RaceDesc3 = vm.Meta.RaceDesc3;
            RaceDesc4 = vm.Meta.RaceDesc4;
            
            // Clears older models before the new one loads. A previous load that is still pending
            // finishes afterwards and drops its model, as only the latest load keeps one.
            foreach (Transform tran in ModelContainer.transform) {
                // Unity defers Destroy to the end of the frame, so the loop still visits every
                // child.
                Destroy(tran.gameObject);
            }

            // The number is captured before the load starts; the completion handler compares it
            // with modelLoads.
            var load = ++modelLoads;
            // The true argument keeps world space when parenting; OnCreateModel later zeroes the
            // rotation and local position.
            var op=Addressables.InstantiateAsync(vm.Meta.ModelMeta.ModelPrefab,ModelContainer,true);
          
            op.Completed+= (obj)=>
            {
                if (load != modelLoads)
                {
                    Destroy(obj.Result);
                    return;
                }
                // currentModel is set before the coroutine starts because OnCreateModel positions
                // currentModel rather than its argument.
                currentModel = obj.Result;
                StartCoroutine(OnCreateModel(obj.Result));
            };
           
        }

        void SetCharacter(CharacterObject meta)
        {
            Gender =meta.Gender;
            Race = RaceTypeCode.Elf;
            var ModelMeta=meta.ModelMeta;
        
            foreach (Transform tran in ModelContainer.transform) {
                Destroy(tran.gameObject);
            }
            Addressables.InstantiateAsync("Address/"+ModelMeta.ModelPrefab,ModelContainer,true);
        }

        /// <summary>
        /// Waits until the end of the frame before adjusting the model. The prefab root must carry
        /// a CharacterModel, since GetComponent is used without a null check.
        /// </summary>
        IEnumerator OnCreateModel(GameObject obj)
        {
            
            yield return new WaitForEndOfFrame();
            // Zeroing all three Euler angles amounts to an identity rotation, discarding the world
            // rotation kept at instantiation.
            var angles = obj.transform.rotation.eulerAngles;
            angles.x = 0;
            angles.y = 0;
            angles.z = 0;
            obj.transform.rotation = Quaternion.Euler(angles);
            obj.GetComponent<CharacterModel>().SetAngle(180, false);
           
            currentModel.transform.localPosition = Vector3.zero;
            SetLayerRecursively(currentModel, LayerMask.NameToLayer("MmoItem"));
        }
        
        /// <summary>
        /// Passing true includes inactive children as well as the root itself, so every object in
        /// the hierarchy gets the layer.
        /// </summary>
        public static void SetLayerRecursively(GameObject go, int layerNumber)
        {
            foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
            {
                trans.gameObject.layer = layerNumber;
            }
        } 

        private ICommand _backHomeCommand;

        public ICommand BackHomeCommand
        {
            get => _backHomeCommand;
            set => SetProperty(ref _backHomeCommand, value);
        }

        private ICommand _lastCommand;

        public ICommand LastCommand
        {
            get => _lastCommand;
            set => SetProperty(ref _lastCommand, value);
        }

        private ICommand _nextCommand;

        public ICommand NextCommand
        {
            get => _nextCommand;
            set => SetProperty(ref _nextCommand, value);
        }

        private ICommand _race1Command;

        public ICommand Race1Command
        {
            get => _race1Command;
            set => SetProperty(ref _race1Command, value);
        }

        private ICommand _race2Command;

        public ICommand Race2Command
        {
            get => _race2Command;
            set => SetProperty(ref _race2Command, value);
        }
        private ICommand _race3Command;

        public ICommand Race3Command
        {
            get => _race3Command;
            set => SetProperty(ref _race3Command, value);
        }
        private ICommand _race4Command;

        public ICommand Race4Command
        {
            get => _race4Command;
            set => SetProperty(ref _race4Command, value);
        }     
        
        private ICommand _sex1Command;
        public ICommand Sex1Command
        {
            get => _sex1Command;
            set => SetProperty(ref _sex1Command, value);
        }

        private ICommand _sex2Command;

        public ICommand Sex2Command
        {
            get => _sex2Command;
            set => SetProperty(ref _sex2Command, value);
        }

        /// <summary>
        /// Wraps from the last item to index 0, e.g. with 3 items at index 2, nextIndex 3 exceeds 2
        /// and becomes 0. If currentVm is not in the list, IndexOf gives -1 and the step lands on
        /// index 0.
        /// </summary>
        void OnClickNextCommand()
        {
            var index = ViewModelList.IndexOf(currentVm);
            var nextIndex = index + 1;
            if (nextIndex > ViewModelList.Count - 1)
            {
                nextIndex = 0;
            }
            Debug.LogFormat("index={0} nextIndex is {1}",index,nextIndex);
            var vm = ViewModelList[nextIndex];
            OnClickItem(vm);
        }
        
        /// <summary>
        /// Wraps from index 0 to the last item, e.g. with 3 items at index 0, lastIndex -1 becomes
        /// 2. If currentVm is not in the list, IndexOf gives -1, so lastIndex is -2 and also wraps
        /// to the last item.
        /// </summary>
        void OnClickLastCommand()
        {
            var index = ViewModelList.IndexOf(currentVm);
            var lastIndex = index - 1;
            if (lastIndex < 0)
            {
                lastIndex = ViewModelList.Count - 1;
            }
            Debug.LogFormat("index={0} lastIndex is {1}",index,lastIndex);
            var vm = ViewModelList[lastIndex];
            OnClickItem(vm);
        }

       

        /// <summary>
        /// Loads HomeScene by name through SceneManager; BackToLevel0 also disconnects but loads
        /// the scene named in GameManager.Settings through Addressables.
        /// </summary>
        void OnClickBackHome()
        {
            NetworkFactory.Instance.Disconnect();
            SceneManager.LoadSceneAsync("HomeScene");
        }

        /// <summary>
        /// ReturnCode 0 leaves CreateButton disabled after the message; any other code re-enables
        /// it and shows the server's DebugMessage.
        /// </summary>
        public void OnCreatePlayerResponse( OperationResponse response)
        {
            if (response.ReturnCode == 0)
            {
                TopMessageViewModel.Show("角色创建成功，请稍后");
            }
            else
            {
                CreateButton.enabled = true;
                CreateButton.interactable = true;
                
                TopMessageViewModel.Show(response.DebugMessage);
            }
        }

        /// <summary>
        /// A null or empty name shows a message and sends nothing. Otherwise CreateButton is
        /// disabled before sending, so repeated clicks send no more requests until a failure
        /// response re-enables it.
        /// </summary>
        public void OnClickCreateCharacter()
        {
            if (string.IsNullOrEmpty(PlayerName))
            {
                TopMessageViewModel.Show("名字不能为空");
                return;
            }

            CreateButton.enabled = false;
            CreateButton.interactable = false;
            
             NetworkFactory.SendOperation(OperationCode.CreatePlayer, characterId, PlayerName);
        }

        public void BackToLevel0()
        {
           
            NetworkFactory.Instance.Disconnect();
            // Single mode unloads the scenes that are currently loaded.
            Addressables.LoadSceneAsync(GameManager.Settings.HomeSceneName,
                mode: LoadSceneMode.Single);
            
        }


        /// <summary>
        /// Keeps the current gender and looks for the first item with the given race; with no match
        /// OnClickItem gets null and the selection stays unchanged.
        /// </summary>
        void OnClickRace(RaceTypeCode race)
        {
            Debug.LogFormat($"clicked race {race}");
            var vm= ViewModelList.FirstOrDefault(p => p.Meta.Race == race&&p.Meta.Gender==CurrentGender);
            OnClickItem(vm);
        }
        
        /// <summary>
        /// Keeps the current race and looks for the first item with the given gender; with no match
        /// the selection stays unchanged.
        /// </summary>
        void OnClickGender(GenderTypeCode gender)
        {
            var vm = ViewModelList.FirstOrDefault(p => p.Meta.Gender == gender&&p.Meta.Race==CurrentRace);
            OnClickItem(vm);
        }
        
       
    }
}
