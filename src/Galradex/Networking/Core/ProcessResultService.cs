namespace Galradex.Networking.Core
{
    /// <summary>
    /// Reports every result that carries a non-zero ErrorCode through IErrorNotifier, with its
    /// ErrorMessage.
    /// </summary>
    public class ProcessResultService : IProcessResultService
    {
        public void Process(IRequestResult result)
        {
            if (result.ErrorCode != 0)
            {
                DependencyManager.Instance.Resolve<IErrorNotifier>().Notify(result.ErrorMessage);
            }
        }
    }
}
