using Hope.Common.Protocol;

namespace Hope.Common.Model
{
    /// <summary>
    /// A row of the task bar, as the TaskBarEntity table sends it.
    /// </summary>
    public class TaskBarEntity
    {
        [NetworkDataMember(Code = 0)] public int Id { get; set; }
        [NetworkDataMember(Code = 1)] public string Title { get; set; }
        [NetworkDataMember(Code = 2)] public string Content { get; set; }
    }
}
