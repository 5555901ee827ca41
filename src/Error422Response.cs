/// <summary>
/// Body of a 422 reply from the web API: each error has a code and its detail messages.
/// </summary>
public class Error422Response
{
    public Error[] errors;

    public class Error
    {
        public string code;
        public string[] detail;
    }
}
