/*
 * Builds a help browser from the HelpItemObject meta table: a category list, the titles in the
 * selected category, and the content of the selected title. OnStart creates one category entry per
 * distinct Category in table order and selects the first. Selecting a category rebuilds TitleList
 * and selects its first title, which sets Content. The static Show jumps to one help item by id
 * through the same two selection steps, then shows the view.
 */
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;

public class 视图_帮助中心 : BaseViewModel<视图_帮助中心>
{
    private string _content;

    protected override void OnStart()
    {
        var categoryNames = new List<string>();
        foreach (var helpItemObject in MetaTable<HelpItemObject>.ItemList)
        {
            // Contains keeps the categories distinct and in first-seen order. Each command's
            // closure captures its own cvm because the variable is declared inside the loop.
            if (!categoryNames.Contains(helpItemObject.Category))
            {
                categoryNames.Add(helpItemObject.Category);
                var cvm = new CategoryViewModel()
                {
                    Category = helpItemObject.Category
                };

                cvm.ClickCommand = new DelegateCommand(() => OnClickCategory(cvm));
                CategoryList.Add(cvm);
            }
        }

        var firstCvm = CategoryList.FirstOrDefault();
        
        if (firstCvm!=null)
        {
            OnClickCategory(firstCvm);
        }
    }

    /// <summary>
    /// Returns without showing the view if the id, its category or its title is not found. Titles
    /// are matched by text, so the first title in the category with that text is the one selected.
    /// </summary>
    public static void Show(int id)
    {
        var meta = MetaTable<HelpItemObject>.ItemList.FirstOrDefault(p => p.Id == id);
        if (meta == null)
        {
            return;
        }

        var cvm = Instance.CategoryList.FirstOrDefault(p => p.Category == meta.Category);
        if (cvm == null)
        {
            return;
        }

        // The category must be selected first, because that rebuilds TitleList, which the title
        // lookup below searches.
        Instance.OnClickCategory(cvm);


        var tvm = Instance.TitleList.FirstOrDefault(p => p.Title == meta.Title);
        if (tvm == null)
        {
            return;
        }

        Instance.OnClickTitle(tvm);

        Instance.View.Show(false);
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

    public string Content
    {
        get { return _content; }
        set { this.SetProperty(ref _content, value, () => Content); }
    }

    public class CategoryViewModel : BindableObject
    {
        private string _category;

        public string Category
        {
            get { return _category; }
            set { this.SetProperty(ref _category, value, () => Category); }
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { this.SetProperty(ref _clickCommand, value, () => ClickCommand); }
        }

        private bool _selected;

        public bool Selected
        {
            get { return _selected; }
            set { this.SetProperty(ref _selected, value, () => Selected); }
        }
    }

    public class TitleViewModel : BindableObject
    {
        public HelpItemObject Meta;

        public TitleViewModel(HelpItemObject meta)
        {
            Meta = meta;
            Title = meta.Title;
        }


        private string _title;

        public string Title
        {
            get { return _title; }
            set { this.SetProperty(ref _title, value, () => Title); }
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { this.SetProperty(ref _clickCommand, value, () => ClickCommand); }
        }

        private bool _selected;

        public bool Selected
        {
            get { return _selected; }
            set { this.SetProperty(ref _selected, value, () => Selected); }
        }
    }

    public ObservableList<CategoryViewModel> CategoryList { get; set; } = new ObservableList<CategoryViewModel>();


    /// <summary>
    /// Clears every Selected flag before setting one, so at most one category is marked. TitleList
    /// is rebuilt from the whole table each time, in table order.
    /// </summary>
    private void OnClickCategory(CategoryViewModel cvm)
    {
        foreach (var categoryViewModel in CategoryList)
        {
            categoryViewModel.Selected = false;
        }
        cvm.Selected = true;


        TitleList.Clear();
        foreach (var helpItemObject in MetaTable<HelpItemObject>.ItemList)
        {
            if (helpItemObject.Category != cvm.Category)
            {
                continue;
            }

            var svm = new TitleViewModel(helpItemObject);
            svm.ClickCommand = new DelegateCommand(() => OnClickTitle(svm));
            TitleList.Add(svm);
        }

        // Auto-selecting the first title keeps Content in step with the category. If the category
        // has no titles, the previous Content stays.
        var firstTvm = TitleList.FirstOrDefault();
        if (firstTvm!=null)
        {
            OnClickTitle(firstTvm); 
        }
    }

    public ObservableList<TitleViewModel> TitleList { get; set; } = new ObservableList<TitleViewModel>();


    /// <summary>
    /// Copies the item's content from its meta into Content and marks only this title as selected.
    /// </summary>
    private void OnClickTitle(TitleViewModel vm)
    {
        Instance.Content = vm.Meta.Content;
        foreach (var titleView in TitleList)
        {
            titleView.Selected = false;
        }

        vm.Selected = true;
    }
}
