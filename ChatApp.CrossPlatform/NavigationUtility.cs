using ChatApp.CrossPlatform.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ChatApp.CrossPlatform
{
    /// <summary>
    /// Routes push notifications to a tab page and hands the remaining path segments to that page.
    /// Works on both iOS and Android root layouts.
    /// </summary>
    public class NavigationUtility
    {
        /// <summary>
        /// Path segment names that a page's navigation handler can compare against. Only TENANTS is
        /// used in this file, to strip the tenant prefix.
        /// </summary>
        public static readonly string ANNOUNCEMENTS = "announcements";
        public static readonly string DIRECT_MESSAGES = "directMessages";
        public static readonly string GROUPS = "groups";
        public static readonly string TENANTS = "tenants";
        public static readonly string TOPICS = "topics";
        public static readonly string TOPIC_MESSAGES = "topicMessages";

        /// <summary>
        /// The tenant segment is a fixed "0" because HandleBasicPathComponents drops it before the
        /// page sees the path.
        /// </summary>
        public static readonly string PATH_NAVIGATION_DIRECT_MESSAGES = "v1/tenants/0/directMessages/{0}";
        public static readonly string PATH_NAVIGATION_ANNOUNCEMENTS = "v1/tenants/0/announcements/{0}";

        public static void NavigateForPushInfo(PushNotificationInfo pPushInfo)
        {
            /*
             * Notification type 2 is a direct message, type 1 is an announcement.
             */
            if (pPushInfo.NotificationType == (int)SharedEnumerations.PushNotificationType.NewDirectMessage)
            {
                // For example, key 42 gives "v1/tenants/0/directMessages/42". That becomes
                // ["directMessages", "42"] once the version and tenant segments are removed.
                List<string> lPath = HandleBasicPathComponents(String.Format(PATH_NAVIGATION_DIRECT_MESSAGES, pPushInfo.Key));
                // Any other notification type falls through both branches and does nothing.
                PopToPage(typeof(DirectMessageListPage), lPath);
            }
            else if (pPushInfo.NotificationType == (int)SharedEnumerations.PushNotificationType.NewAnnouncement)
            {
                List<string> lPath = HandleBasicPathComponents(String.Format(PATH_NAVIGATION_ANNOUNCEMENTS, pPushInfo.Key));
                PopToPage(typeof(AnnouncementListPage), lPath);
            }
        }

        /// <summary>
        /// This convenience method pops the app back to the page indicated.  This will also handle popping up any modals or detail pages
        /// that might be in the way.
        /// </summary>
        /// <param name="pPageType"></param>
        public static void PopToPage(Type pPageType, List<string> pPathComponents = null)
        {
            // Only iOS and Android are handled. On any other platform this method does nothing.
            switch (Device.RuntimePlatform)
            {
                /*
                 * If the device is an iOS device then this is easy.  Just pop to the root of the navigation page that
                 * matches the page you are navigating to (or its bottom page).
                 */
                case Device.iOS:
                    PopToPageIOS(pPageType, pPathComponents);
                    break;
                /*
                 * If the device is an android device then this is a bit more of a task.  Android uses master detail independently
                 * but the routine is the same.  First pop off any modals that might be in the way.  Then determine which detail
                 * page to load to based on the type of page sent.
                 */
                case Device.Android:
                    PopToPageAndroid(pPageType, pPathComponents);
                    break;
            }
        }

        /// <summary>
        /// This convenience method pops the app back to the page indicated.  This will also handle popping up any modals that might
        /// be in the way.
        /// </summary>
        /// <param name="pPageType"></param>
        public static void PopToPageIOS(Type pPageType, List<string> pPathComponents)
        {
            /*
             * Pop the root page to root and then pop the page.
             */
            RootPageIOS lRootPage = PopToRootIOS();

            /*
             * Check if we new the root page and then pop it back to root.
             */
            if (lRootPage != null)
            {
                // The foreach casts every tab child to NavigationPage, so a tab of any other type
                // throws InvalidCastException here.
                foreach (NavigationPage lNavigationPage in lRootPage.Children)
                {
                    /*
                    * Get the root page of the navigation page or the base page of the navigation page tree.
                    */
                    Page lRootPageOfNavigation = lNavigationPage.Navigation.NavigationStack.FirstOrDefault();

                    /*
                     * Check if there is a match on page type and pop.
                     */
                    if (lRootPageOfNavigation.GetType() == pPageType)
                    {
                        /*
                        * Pop to it.
                        */
                        lNavigationPage.PopToRootAsync(false);

                        /*
                        * Set the current page on this tab.
                        */
                        lRootPage.CurrentPage = lNavigationPage;

                        /*
                         * If there is a path to handle, handle it.
                         */
                        if (pPathComponents != null)
                        {
                            /*
                             * If the page can handle push notification, call the handler.
                             */
                            IPushNotificationsAble lPushNotificationAble = lRootPageOfNavigation as IPushNotificationsAble;

                            // The handler goes to the root page captured before the pop. A root
                            // page that does not implement the interface quietly ignores the path.
                            if (lPushNotificationAble != null)
                            {
                                lPushNotificationAble.HandleNavigationRequest(pPathComponents);
                            }
                        }

                        /*
                        * Break because we served breakfast.
                        */
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// This convenience method pops the app back to the Android page indicated.  This will also handle popping up any modals that might
        /// be in the way.
        /// </summary>
        /// <param name="pPageType"></param>
        public static void PopToPageAndroid(Type pPageType, List<string> pPathComponents)
        {
            /*
             * Pop the root page to root.
             */
            RootPageAndroidDetail lRootPage = PopToRootAndroid();

            /*
             * Determine the detial page we'll be using and set it.
             */
            if (pPageType == typeof(AnnouncementListPage))
            {
                // A fresh detail page is built each time, so any navigation state on the old
                // detail is discarded. A page type outside these three keeps the current detail
                // unchanged.
                lRootPage.Detail = PageUtility.CreateAnnouncementsPage();
            }
            else if (pPageType == typeof(GroupListPage))
            {
                lRootPage.Detail = PageUtility.CreateGroupsPage();
            }
            else if (pPageType == typeof(DirectMessageListPage))
            {
                lRootPage.Detail = PageUtility.CreateDirectMessagesPage();
            }

            /*
             * If there is a path to handle, handle it.
             */
            if (pPathComponents != null)
            {
                /*
                 * If the page can handle push notification, call the handler.
                 */
                IPushNotificationsAble lPushNotificationAble = lRootPage.Detail.Navigation.NavigationStack.FirstOrDefault() as IPushNotificationsAble;

                // The handler is looked up on the new detail's stack. A path is only delivered
                // when the chosen page type was one of the three rebuilt above.
                if (lPushNotificationAble != null)
                {
                    lPushNotificationAble.HandleNavigationRequest(pPathComponents);
                }
            }
        }

        /// <summary>
        /// This method will pop all modals and then return the root navigation page.  Returning the root
        /// navigation page assists with iOS navigation because iOS must keep a root page build on the heap.
        /// </summary>
        /// <returns></returns>
        private static RootPageIOS PopToRootIOS()
        {
            /*
             * The root page we will return.
             */
            RootPageIOS lRootPage = null;

            /*
             * Get the container, it has detail... and the container could have
             * modals that navigate to the RootPage.
             */
            RootPageIOSDetail lMaster = App.Instance.MainPage as RootPageIOSDetail;

            /*
             * If we were able to cast the Root Page, then go through the Modals in the heirachy and call pop and
             * hold the root page with if we come across it.
             */
            if (lMaster != null)
            {
                /*
                 * Loop through the Modal Stack, we are looking for the loaded page.  Take into account that
                 * a modal presentation method of the root page could have been loaded.  Be sure to take that
                 * into account and keep the root page.  We don't want to destroy this page.
                 */
                for (int i = lMaster.Detail.Navigation.ModalStack.Count - 1; i >= 0; i--)
                {
                    /*
                     * If this is the loaded page, then stop and return it because all other modals
                     * in the heirarchy are already popped.
                     */
                    lRootPage = lMaster.Detail.Navigation.ModalStack[i] as RootPageIOS;


                    /*
                     * If we were not able to cast, then this is not the page we are looking for.
                     * Pop the modal and then continue to loop, we are getting close.
                     */
                    if (lRootPage == null)
                    {
                        // The pop is not awaited, so the loop reads ModalStack while pops may
                        // still be pending. The indexes go from top to bottom, and the loop stops
                        // at the first RootPageIOS.
                        lMaster.Detail.Navigation.PopModalAsync(false);
                    }
                    /*
                     * This is the page we want return it and stop looping.  The modals are popped.
                     */
                    else
                    {
                        break;
                    }
                }

                /*
                 * If we were not able to find a modal of the loaded page, then check the navigation stack.
                 */
                if (lRootPage == null)
                {
                    /*
                     * Loop through the Navigation Stack, we are looking for the loaded page.  Take into account that
                     * the root page could have been pushed.  Be sure to take that
                     * into account and keep the root page.  We don't want to destroy this page.
                     */
                    for (int i = lMaster.Detail.Navigation.NavigationStack.Count - 1; i >= 0; i--)
                    {
                        /*
                         * If this is the loaded page, then stop and return it because all other pages
                         * in the heirarchy are already popped.
                         */
                        lRootPage = lMaster.Detail.Navigation.NavigationStack[i] as RootPageIOS;

                        /*
                         * If we were not able to cast, then this is not the page we are looking for.
                         * Pop the page and then continue to loop, we are getting close.
                         */
                        if (lRootPage == null)
                        {
                            // The pop is not awaited here either. Pages above the first
                            // RootPageIOS found on the navigation stack are removed.
                            lMaster.Detail.Navigation.PopAsync(false);
                        }
                        /*
                         * This is the page we want return it and stop looping.  The pages are popped.
                         */
                        else
                        {
                            break;
                        }
                    }

                    /*
                     * If we were able to handle the stack, then return the root page.
                     */
                    if (lRootPage != null)
                    {
                        // If RootPageIOS was found on the stack, the early return skips the
                        // PopToRootAsync on the current tab below.
                        return (lRootPage);
                    }

                    // This is the fallback when no modal or stacked page is a RootPageIOS. In that
                    // case the detail itself is expected to be the tab container.
                    lRootPage = lMaster.Detail as RootPageIOS;

                    /*
                     * If the root page is not null, then pop back to root.
                     */
                    if (lRootPage != null)
                    {
                        NavigationPage lCurrentPage = lRootPage.CurrentPage as NavigationPage;

                        /*
                         * If the current page is not null, then pop back to root.
                         */
                        if (lCurrentPage != null)
                        {
                            // Only the selected tab is reset here. PopToPageIOS later resets the
                            // target tab as well.
                            lCurrentPage.PopToRootAsync(false);
                        }
                    }
                }
            }

            /*
             * Return the root page that we have found.  Hopefully it was found.
             */
            return (lRootPage);
        }

        /// <summary>
        /// This method will pop all modals and then return the root navigation page.
        /// </summary>
        /// <returns></returns>
        private static RootPageAndroidDetail PopToRootAndroid()
        {
            /*
             * The root page we will return.
             */
            RootPageAndroidDetail lRootPage = App.Instance.MainPage as RootPageAndroidDetail;

            /*
             * Loop through the Modal Stack, we are looking for the loaded page.  Take into account that
             * a modal presentation method of the root page could have been loaded.  Be sure to take that
             * into account and keep the root page.  We don't want to destroy this page.
             */
            for (int i = lRootPage.Detail.Navigation.ModalStack.Count - 1; i >= 0; i--)
            {
                /*
                 * If this is the loaded page, then stop and return it because all other modals
                 * in the heirarchy are already popped.
                 */
                RootPageAndroidDetail lFoundRootPage = lRootPage.Detail.Navigation.ModalStack[i] as RootPageAndroidDetail;


                /*
                 * If we were not able to cast, then this is not the page we are looking for.
                 * Pop the modal and then continue to loop, we are getting close.
                 */
                if (lFoundRootPage == null)
                {
                    // The pop is not awaited. Modals are popped from the top down until a
                    // RootPageAndroidDetail is found, but the method always returns MainPage, not
                    // the page found. lRootPage is dereferenced without a null check, so this
                    // throws if MainPage is not a RootPageAndroidDetail.
                    lRootPage.Detail.Navigation.PopModalAsync(false);
                }
                /*
                 * This is the page we want return it and stop looping.  The modals are popped.
                 */
                else
                {
                    break;
                }
            }

            /*
             * Return the root page that we have found.  Hopefully it was found.
             */
            return (lRootPage);
        }

        /// <summary>
        /// Removes the version segment, and the "tenants"/id pair when it comes next. For example,
        /// "v1/tenants/0/announcements/7" gives ["announcements", "7"].
        /// </summary>
        private static List<string> HandleBasicPathComponents(string pPath)
        {
            // Split never returns null and always yields at least one element, even for an empty
            // string.
            List<string> lPathComponents = pPath.Split('/').ToList();

            if (lPathComponents == null || lPathComponents.Count < 1)
            {
                throw new ArgumentNullException("pPath");
            }

            lPathComponents.RemoveAt(0);

            if (lPathComponents.FirstOrDefault() == TENANTS)
            {
                lPathComponents.RemoveAt(0);
                // The first RemoveAt drops "tenants" and the second drops the tenant id. The
                // second call throws if the path ends right after "tenants".
                lPathComponents.RemoveAt(0);
            }

            return lPathComponents;
        }
    }
}
