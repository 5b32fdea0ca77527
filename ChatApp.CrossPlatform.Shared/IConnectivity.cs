/*
 * Contract with one parameterless setup step for connectivity handling.
 */
namespace ChatApp.CrossPlatform.Shared
{
  public interface IConnectivity
  {
      void SetupConnectivity();
  }
}
