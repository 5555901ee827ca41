/*
 * Lists star-upgrade rewards for the animal in UiState.SelectedAnimal. Each time the view starts
 * showing, it scrolls to the top, clears the rows and looks up the animal's AnimalObject meta by
 * AnimalType. If no animal is selected or no meta matches, the list stays empty. Otherwise stars 1
 * to 5 each add a heading row followed by one row per skill. Rows for stars up to
 * 视图_武将.Instance.Star use the second color pair, and all other rows use the first.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.UI;

namespace Components.CommonUi.Scripts
{
    public class 视图_升星详情:BaseViewModel<视图_升星详情>
    {
        /// <summary>
        /// Colors set in the inspector. Pair 0 is for stars not yet reached and pair 1 for stars
        /// reached.
        /// </summary>
        public Color TextColor0;
        public Color OutlineColor0;
        public Color TextColor1;
        public Color OutlineColor1;
        public ScrollRect ScrollRect;
        protected override void OnStart()
        {
        }

        public ObservableList<ItemViewModel> ItemViewModelList { get; set; } =
            new ObservableList<ItemViewModel>();

        private AnimalObject _meta;
        protected override void OnShowStart()
        {
            // A normalized position of (0, 1) is the top-left of a ScrollRect, so the list always
            // opens at its first row.
            ScrollRect.normalizedPosition = new Vector2(0f,1f);
            // Rows are cleared before the early returns, so rows for a previously selected animal
            // never stay on screen.
            ItemViewModelList.Clear();
            if (UiState.SelectedAnimal == null)
            {
                return;
            }
            _meta =
                MetaTable<AnimalObject>.ItemList.FirstOrDefault(p => p.Id == UiState.SelectedAnimal.AnimalType);
            if (_meta == null)
            {
                return;
            }
            SetupStar(1,_meta.Star1);
            SetupStar(2,_meta.Star2);
            SetupStar(3,_meta.Star3);
            SetupStar(4,_meta.Star4);
            SetupStar(5,_meta.Star5);
        }

        private void SetupStar(int star,IEnumerable<ByteItem> items)
        {
            // For example, with Star 3, stars 1 to 3 and their skills get the second color pair,
            // while stars 4 and 5 keep the first.
            var active = 视图_武将.Instance.Star >= star;
            var starItemViewModel = new ItemViewModel
            {
                Content = "升至"+star+"星",
                TextColor = TextColor0,
                OutlineColor = OutlineColor0
            };
            if (active)
            {
                starItemViewModel.TextColor = TextColor1;
                starItemViewModel.OutlineColor = OutlineColor1;
            }
            ItemViewModelList.Add(starItemViewModel);
            foreach (var item in items)
            {
                // Each ByteItem gives a spell id (Id) and the level (V) that this star grants.
                var skillId = item.Id;
                var skillLevel = item.V;
                // Skills whose id has no SpellObject meta add no row.
                var skillMeta =
                    MetaTable<SpellObject>.ItemList.FirstOrDefault(p => p.Id == skillId);
                if (skillMeta != null)
                {
                    // For level 2 the row reads as the spell name, then "2级:", then Level2. Levels
                    // other than 1 to 3 get only this prefix.
                    var content = skillMeta.Name+skillLevel+"级:";
                    if (skillLevel == 1)
                    {
                        content += skillMeta.Level1;
                    }
                    else if (skillLevel == 2)
                    {
                        content += skillMeta.Level2;
                    }
                    else if (skillLevel == 3)
                    {
                        content += skillMeta.Level3;
                    }
                    var itemViewModel = new ItemViewModel
                    {
                        Content = content,
                        TextColor = TextColor0,
                        OutlineColor = OutlineColor0
                    };
                    if (active)
                    {
                        itemViewModel.TextColor = TextColor1;
                        itemViewModel.OutlineColor = OutlineColor1;
                    }
                    ItemViewModelList.Add(itemViewModel);
                }
            }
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
        /// One bindable row of text with its own text and outline colors.
        /// </summary>
        public class ItemViewModel : BindableObject
        {
            private Color _outlineColor;
            private Color _textColor;
            private string _content;
            

            public Color OutlineColor
            {
                get => _outlineColor;
                set { SetProperty(ref _outlineColor, value); }
            }

            public Color TextColor
            {
                get => _textColor;
                set { SetProperty(ref _textColor, value); }
            }

            public string Content
            {
                get => _content;
                set { SetProperty(ref _content, value); }
            }
        }
    }
}
