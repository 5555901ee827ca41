namespace Hope.Common.Code
{
    /// <summary>
    /// Parameter keys of the equipment replies; Parameter to Parameter3 are the positional keys 1 to 3.
    /// </summary>
    public enum ProtCode : byte
    {
        Parameter = ParameterCode.多用途参数1,
        Parameter2 = ParameterCode.多用途参数2,
        Parameter3 = ParameterCode.多用途参数3,
        PropId = ParameterCode.PropId,
        PropId2 = 39
    }
}
