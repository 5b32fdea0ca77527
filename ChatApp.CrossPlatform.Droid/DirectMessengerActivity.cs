/*
 * Shows one direct-message thread with the ChatKit message list. Messages already held in
 * DirectMessageChatPage's static lists are loaded when the activity is created. New ones arrive
 * through the static BroadcastedMessages collection and are put at the newest end. Sending adds a
 * local preview under a random id, posts the text, and removes the preview if the send returns
 * nothing. Scrolling to the oldest end fetches earlier pages by DirectMessageChatPage.PageKey
 * until the server sends no paging data. Long-press selection turns on a copy action. Back either
 * clears the selection or closes the Forms modals that opened this screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ChatApp.CrossPlatform.Shared;
using Com.Stfalcon.Chatkit.Commons;
using Com.Stfalcon.Chatkit.Messages;
using Com.Stfalcon.Chatkit.Utils;
using Java.Lang;
using Java.Util;
using static Com.Stfalcon.Chatkit.Messages.MessagesList;

namespace ChatApp.CrossPlatform.Droid
{
    /// <summary>
    /// Handling keyboard, screen-size and orientation changes in place keeps the activity alive, so
    /// the adapter, collected messages and event subscription survive those changes.
    /// </summary>
    [Activity(Theme = "@style/MessagingTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class DirectMessengerActivity : MessengerActivity, MessageInput.IInputListener, MessagesListAdapter.IOnLoadMoreListener, MessagesListAdapter.ISelectionListener
    {
        /// <summary>
        /// A field initializer, so the snapshot of DirectMessageChatPage.DirectMessages is taken
        /// when the activity object is built, before OnCreate.
        /// </summary>
        public List<Message> ExistingMessages = UpdateChatKitMessages();
        public List<Message> LoadedEarlierMessages = new List<Message>();
        public List<Message> Messages = new List<Message>();
		MessagesList messagesList;
        /// <summary>
        /// The adapter compares each message's user id with this value to choose the outgoing or
        /// incoming layout.
        /// </summary>
        protected string senderId = DirectMessageChatPage.SenderID.ToString();
		/// <summary>
		/// Set while a page request is awaited, so further scroll callbacks do not start a second
		/// request.
		/// </summary>
		bool IsCurrentlyLoadingMore = false;
        /// <summary>
        /// Kept from OnCreateOptionsMenu so selection changes can show or hide the copy item; it is
        /// null until that call.
        /// </summary>
        IMenu menu;
        /// <summary>
        /// Read by OnBackPressed: a non-zero count makes Back clear the selection instead of
        /// leaving.
        /// </summary>
        int selectionCount;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activity_chat);
			this.Window.SetStatusBarColor(Color.Black);
            this.Title = this.Intent.GetStringExtra("Title") ?? "LanvoVan";
			messagesList = FindViewById<MessagesList>(Resource.Id.messagesList);
			InitAdapter();


            FindViewById<MessageInput>(Resource.Id.input).SetInputListener(this);
            // Subscribes to the static collection; OnDestroy later replaces that collection, so
            // this handler no longer sees messages added to the new one.
            DirectMessageChatPage.BroadcastedMessages.CollectionChanged += BroadcastedDirectMessageCollectionChangedMethod;
        }
			

        private void InitAdapter()
		{

            var holdersConfig = new MessageHolders();
            holdersConfig.SetIncomingTextConfig(Java.Lang.Class.FromType(typeof(CustomIncomingDirectMessageTextMessageViewHolder)), Resource.Layout.item_custom_incoming_text_message);
            holdersConfig.SetOutcomingTextConfig(Java.Lang.Class.FromType(typeof(CustomOutcomingTextMessageViewHolder)), Resource.Layout.item_custom_outcoming_text_message);
            // No image loader is given, so no avatar images are loaded.
            messagesAdapter = new MessagesListAdapter(senderId, holdersConfig, null);
            messagesAdapter.SetLoadMoreListener(this);
            messagesAdapter.EnableSelectionMode(this);
            // Date headers come from MessengerActivity.Format: "today", "yesterday", or a full
            // weekday and date.
            messagesAdapter.SetDateHeadersFormatter(this);

            // The list is added in reverse so it matches the adapter, which keeps the newest
            // message at its start.
            messagesAdapter.AddToEnd(ExistingMessages, true);
			messagesList.SetAdapter(messagesAdapter);
		}

        public static List<Message> UpdateChatKitMessages()
        {
            var holder = new List<Message>();

            foreach (var localMsg in DirectMessageChatPage.DirectMessages)
            {
                // CreatedOn goes through epoch milliseconds and then FormatTwelveHourTime, which
                // truncates to whole seconds; for example 14:05:30.750 comes back as 14:05:30.000.
                var tempDate = FormatTwelveHourTime(new Java.Util.Date(localMsg.CreatedOn.ToUnixTimeMilliseconds()));

                // Only messages built here get a Status; broadcast, loaded and preview messages
                // leave it unset. Trailing CR/LF is trimmed, and null Content stays null.
                holder.Add(new Message() { CreatedAt = tempDate, Id = localMsg.DirectMessageID.ToString(), Text = localMsg.Content?.TrimEnd('\r', '\n'), User = new User() { Id = localMsg.CreatedByUserID.ToString(), Name = localMsg.CreatedByName }, Status =SharedHelper.GetMessageStatusText(App.Instance.CurrentUserID,localMsg) });
            }

            return holder;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Swapping in a fresh collection discards any broadcast messages still held, so the
            // next screen starts empty.
            DirectMessageChatPage.BroadcastedMessages = new ObservableCollection<DirectMessage>();
        }

        /// <summary>
        /// On each Add only the added messages are put in the list, so earlier ones are not added
        /// again.
        /// </summary>
        public virtual void BroadcastedDirectMessageCollectionChangedMethod(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add is handled; removes, replaces and resets do not change the list.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (DirectMessage message in e.NewItems)
                {
                    var tempDate = FormatTwelveHourTime(new Java.Util.Date(message.CreatedOn.ToUnixTimeMilliseconds()));
                    // AddToStart puts each new message at the newest end, and true scrolls the
                    // list to it.
                    messagesAdapter.AddToStart(new Message() { CreatedAt = tempDate, Id = message.DirectMessageID.ToString(), Text = message.Content?.TrimEnd('\r', '\n'), User = new User() { Id = message.CreatedByUserID.ToString(), Name = message.CreatedByName } }, true);
                }

            }
        }

        public bool OnSubmit(Java.Lang.ICharSequence input)
        {
            // The random id lets PressedSendButton find and delete this preview if the send fails.
            var previewId = Guid.NewGuid().ToString();
            messagesAdapter.AddToStart(new Message()
            {
                CreatedAt = FormatTwelveHourTime(new Java.Util.Date()),
                Id = previewId,
                Text = input.ToString()?.TrimEnd('\r', '\n'),
                User = new User() { Id = App.Instance.CurrentUserID.ToString(), Name = App.Instance.CurrentUser.FullName }
            },
                true);
            // Called without awaiting; OnSubmit returns at once while the send runs on.
            PressedSendButton(input.ToString(), previewId);
            return true;
        }

        /// <summary>
        /// async void: errors from sending are not observed by the caller; when the send returns
        /// nothing, the local preview is dropped.
        /// </summary>
        public async void PressedSendButton(string pContent, string pPreviewId)
        {
            // Checked in OnBackPressed to decide whether the preceding modal is popped as well.
            DirectMessageChatPage.SentAtLeastOneMessage = true;

            // DirectMessageThreadID must have a value, or .Value throws before anything is sent.
            DirectMessage newMessage = await DirectMessageProcessor.Instance.Send_Message(DirectMessageChatPage.DirectMessageThreadID.Value, pContent, App.Instance.CurrentUserID, App.Instance.CurrentUserToken, App.Instance.CurrentUser.FullName);

            if (newMessage != null)
            {
                // The server's copy is added to the thread's list; the preview stays in the
                // adapter under its random id.
                DirectMessageChatPage.DirectMessageThread.DirectMessages.Add(newMessage);
            }
            else
            {
                messagesAdapter.DeleteById(pPreviewId);
            }
        }

        /// <summary>
        /// The adapter calls this when the list is scrolled to its oldest end. A null PageKey means
        /// there is nothing earlier to fetch.
        /// </summary>
        public void OnLoadMore(int page, int totalitemscount)
        {
            if (IsCurrentlyLoadingMore == false)
            {
                if (DirectMessageChatPage.PageKey != null)
                {
                    LoadMessages();
                }
            }
        }
        protected void LoadMessages()
        {
            // A new Handler posts to the current thread's looper, so the work runs as a separate
            // queued callback and its UI updates stay on that thread.
            new Handler().PostDelayed(async () =>
            {
                IsCurrentlyLoadingMore = true;
                LoadedEarlierMessages = new List<Message>();

                // PageKey is read when the callback runs, not when OnLoadMore checked it.
                var directMessageThread = await DirectMessageProcessor.Instance.Load_EarlierDirectMesssages(App.Instance.CurrentUserID, DirectMessageChatPage.DirectMessageThreadID.Value, App.Instance.CurrentUserToken, DirectMessageChatPage.PageKey.Value);

                // A null or empty result leaves PageKey unchanged, so the next scroll asks for the
                // same page again.
                if ((directMessageThread != null) && (directMessageThread.DirectMessages.Any()))
                {
                    DirectMessageChatPage.PageKey = directMessageThread.LastPageRetrieved;

                    // Sorted oldest first and then added in reverse, so the page reaches the older
                    // end of the adapter newest first and the list stays in order.
                    foreach (var message in directMessageThread.DirectMessages.OrderBy(x => x.CreatedOn))
                    {
                        var tempDate = FormatTwelveHourTime(new Java.Util.Date(message.CreatedOn.ToUnixTimeMilliseconds()));
                        LoadedEarlierMessages.Add(new Message() { CreatedAt = tempDate, Id = message.DirectMessageID.ToString(), Text = message.Content?.TrimEnd('\r', '\n'), User = new User() { Id = message.CreatedByUserID.ToString(), Name = message.CreatedByName } });
                    }

                    messagesAdapter.AddToEnd(LoadedEarlierMessages, true);

                    // No paging data marks the last page; removing the listener stops further
                    // OnLoadMore calls.
                    if (directMessageThread.PagingData == null)
                    {
                        messagesAdapter.SetLoadMoreListener(null);
                    }

                }

                IsCurrentlyLoadingMore = false;

            }, 0);
        }

        public void OnSelectionChanged(int count)
        {
            selectionCount = count;
            // The copy action is visible only while at least one message is selected.
            menu.FindItem(Resource.Id.copy).SetVisible(count > 0);


        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.menu = menu;
            MenuInflater.Inflate(Resource.Menu.chat_actions_menu, menu);
            // Hides the copy item when the menu is first built.
            OnSelectionChanged(0);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.copy)
            {

                // Selected messages are copied using the base class formatter, which takes only
                // each message's text.
                messagesAdapter.CopySelectedMessagesText(this, GetMessageStringFormatter(), true);
                AppUtils.ShowToast(this, Resources.GetString(Resource.String.copied_message), true);
            }
            return true;
        }

        public override void OnBackPressed()
        {
            if (selectionCount == 0)
            {
                var app = App.Instance;
                // The Forms modals are popped only when the main page is RootPageAndroidDetail;
                // otherwise Back just closes the activity.
                if (app.MainPage is RootPageAndroidDetail)
                {
                    var rootPage = (RootPageAndroidDetail)app.MainPage;

                    // pop current modal (DirectMessageChatPage)
                    rootPage.Detail.Navigation.PopModalAsync(false);

                    // After a message was sent from a thread opened through the new-message modal,
                    // that modal is popped too, so Back does not return to it.
                    if (DirectMessageChatPage.SentAtLeastOneMessage && DirectMessageChatPage.CameFromNewUpdateDirectMessageModal)
                    {
                        // remove the preceding modal
                        rootPage.Detail.Navigation.PopModalAsync(false);
                    }
                }

                // Closes this activity after the Forms navigation has been adjusted.
                base.OnBackPressed();
            }
            else
            {
                // With messages selected, Back only clears the selection and the activity stays
                // open.
                messagesAdapter.UnselectAllItems();
            }
        }

    }

}
