namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A place a prop is obtained from, listed on its PropObject row.
    /// </summary>
    public class PropFromItem
    {
        public PropFromCode FromCode { get; set; }
        public string Icon { get; set; }
    }
}
