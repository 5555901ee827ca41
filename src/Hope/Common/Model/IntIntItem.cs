namespace Hope.Common.Model
{
    /// <summary>
    /// An int id with an int value, e.g. a prop and its count. Sent as custom type IntInt.
    /// </summary>
    public class IntIntItem
    {
        public int Id;
        public int V;
    }
}
