/*
 * Gives singleton web-API services a RunSafeNet helper that awaits a task through
 * TaskHelper.RunSafeNet and, on any exception, passes it to AsyncErrorHandler before rethrowing it
 * to the caller.
 */
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.Tools;

namespace TALDEVAN.Services.WebApi
{
    public abstract class BaseService<T> : SingletonBase<T> where T : ISingletonManageable, new()
    {
        protected BaseService() { }

        public async Task RunSafeNet(Task task)
        {
            try
            {
                await TaskHelper.RunSafeNet(task);
            }
            catch (System.Exception e)
            {
                AsyncErrorHandler.HandleException(e);
                throw;
            }
        }
    }
}
