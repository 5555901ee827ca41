namespace Hope.Common.Model
{
    /// <summary>
    /// Whose command the battle waits for; unboxed from a byte.
    /// </summary>
    public enum InputStageTypeCode : byte
    {
        未知 = 0,
        武将手动指令 = 1,
        侍从手动指令 = 2,
        人物技能 = 武将手动指令,
        战宠技能 = 侍从手动指令
    }
}
