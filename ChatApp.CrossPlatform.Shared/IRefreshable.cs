/*
 * Contract for reloading data asynchronously when an event subscription fires, with an optional
 * flag.
 */
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform.Shared
{
  public interface IRefreshable
  {
      System.Threading.Tasks.Task ReloadDataFromEventSubscription(bool? pArg1 = null); //NOTE: for dashboard
  }
}
