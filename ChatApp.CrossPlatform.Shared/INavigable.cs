/*
 * Contract for handling a navigation request given as a list of path components.
 */
using System.Collections.Generic;

namespace ChatApp.CrossPlatform.Shared
{
    public interface INavigable
    {
        void HandleNavigationRequest(List<string> pathComponents);
    }
}
