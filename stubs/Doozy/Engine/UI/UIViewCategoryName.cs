// Stand-in for Doozy's UIViewCategoryName, a view named by category and name (UI framework stand-in).
namespace Doozy.Engine.UI
{
    public class UIViewCategoryName
    {
        public string Category = "";
        public string Name = "";

        public UIViewCategoryName()
        {
        }

        public UIViewCategoryName(string category, string name)
        {
            Category = category;
            Name = name;
        }
    }
}
