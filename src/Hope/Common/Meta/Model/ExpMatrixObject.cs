namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// The experience a level takes (table ExpMatrixObject).
    /// </summary>
    public class ExpMatrixObject
    {
        public int Level { get; set; }
    }
}
