namespace Hope.Client
{
    /// <summary>
    /// Makes a worker from the raw JSON it is to work on.
    /// </summary>
    public interface IWorkManInitiator
    {
        WorkManBase CreateWorkMan(string jsonstring);
    }
}
