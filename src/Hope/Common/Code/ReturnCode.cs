namespace Hope.Common.Code
{
    /// <summary>
    /// Return code of a response component; OK (0) means success, as ErrorCodes.OK.
    /// </summary>
    public enum ReturnCode : short
    {
        OK = 0
    }
}
