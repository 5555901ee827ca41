namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// Props the code names; each value is the PropObject id.
    /// </summary>
    public enum PropType
    {
        银币 = 5001,
        补天缺神兵片 = 5002,
        虚空补天 = 5003
    }
}
