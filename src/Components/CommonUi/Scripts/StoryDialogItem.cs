namespace Components.CommonUi.Scripts
{
    /// <summary>
    /// One line of a story dialogue and whether the hero speaks it.
    /// </summary>
    public class StoryDialogItem
    {
        public string Content;
        public bool IsSelf;
    }
}
