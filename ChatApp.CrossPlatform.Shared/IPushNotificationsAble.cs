/*
 * Contract with the same navigation-request method as INavigable, taking path components.
 */
using System.Collections.Generic;

namespace ChatApp.CrossPlatform.Shared
{
  public interface IPushNotificationsAble
  {
     void HandleNavigationRequest(List<string> pPathComponents);
  }
}
