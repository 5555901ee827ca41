namespace Hope.Common.Code
{
    /// <summary>
    /// Return codes of operation responses, compared with OperationResponse.ReturnCode (a short).
    /// OK is 0, the code every caller treats as success.
    /// </summary>
    public static class ErrorCodes
    {
        public const short OK = 0;
        public const short VersionInvalid = 1;
        public const short AuthInvalid = 2;

        /// <summary>
        /// EnterGame answers this when the account has no character yet.
        /// </summary>
        public const short AssetsReq = 3;
    }
}
