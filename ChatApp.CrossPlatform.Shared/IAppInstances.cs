/*
 * Contract with a single parameterless hook for applying app-specific instances.
 */
namespace ChatApp.CrossPlatform.Shared
{
  public interface IAppInstances
  {
   void ApplySpecificAppInstances();

  }
}
