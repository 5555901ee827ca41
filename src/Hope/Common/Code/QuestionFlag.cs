namespace Hope.Common.Code
{
    /// <summary>
    /// The options of a quiz question, named after the keys 101-104 that carry them.
    /// </summary>
    public enum QuestionFlag : byte
    {
        Q101 = 101,
        Q102 = 102,
        Q103 = 103,
        Q104 = 104
    }
}
