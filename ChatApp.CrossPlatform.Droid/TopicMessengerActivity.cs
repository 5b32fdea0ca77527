/*
 * Shows one topic's messages in a Chatkit MessagesList, driven by static state on TopicChatPage.
 * The first messages come from TopicChatPage.TopicMessages, broadcasts arrive through the
 * BroadcastedMessages collection, and sent messages are added once MessageProcessor returns them.
 * When the adapter asks for more, older pages are fetched by TopicProcessor using
 * TopicChatPage.PageKey and appended. The selection count drives the copy and delete menu items,
 * and back either clears the selection or pops the Forms modal page and closes the activity.
 */
using Android.App;
using Android.Content.PM;
using System.Collections.Generic;
using Com.Stfalcon.Chatkit.Messages;
using Java.Lang;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using ChatApp.CrossPlatform.Shared;
using Topic = ChatApp.CrossPlatform.Shared.Topic;
using Android.Graphics;
using Android.Content;
using Android.Views;
using Android.OS;
using Color = Android.Graphics.Color;

namespace ChatApp.CrossPlatform.Droid
{
    [Activity(Theme = "@style/MessagingTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class TopicMessengerActivity : MessengerActivity,
       MessageInput.IInputListener, MessagesListAdapter.IOnLoadMoreListener, MessagesListAdapter.ISelectionListener
    {
        private MessagesList messagesList;
        private bool IsCurrentlyLoadingMore;
        private IMenu menu;
        private int selectionCount;

        /// <summary>
        /// This initializer runs at construction, before OnCreate, so it copies
        /// TopicChatPage.TopicMessages as they are when the activity is created.
        /// </summary>
        public List<Message> ExistingMessages = UpdateChatKitMessages();
        public List<Message> LoadedEarlierMessages = new List<Message>();
        public List<Message> Messages = new List<Message>();
        /// <summary>
        /// The adapter compares each message's user id with this value to choose between the
        /// incoming and outgoing layouts.
        /// </summary>
        protected string senderId = TopicChatPage.SenderID.ToString();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_chat);

            Window.SetStatusBarColor(Color.Black);

            Title = Intent.GetStringExtra("Title") ?? "GlowChat";

            messagesList = FindViewById<MessagesList>(Resource.Id.messagesList);
            InitAdapter();

            MessageInput input = FindViewById<MessageInput>(Resource.Id.input);
            // For an archived topic the input's child views are removed, so nothing can be typed
            // or sent.
            if (TopicChatPage.CameFromArchivedPage == false)
            {
                input.SetInputListener(this);
            }
            else
            {
                input.RemoveAllViews();
            }

            // The subscription comes after InitAdapter, so messagesAdapter exists by the time the
            // handler adds broadcasts to it.
            TopicChatPage.BroadcastedMessages.CollectionChanged += BroadcastedTopicMessageCollectionChangedMethod;
        }

        protected override void OnStart()
        {
            base.OnStart();
            AppBackgroundedUtility.ApplicationWillEnterForeground();
        }

        protected override void OnResume()
        {
            base.OnResume();

            AppBackgroundedUtility.ApplicationWillEnterForeground();
        }

        protected override void OnPause()
        {
            AppBackgroundedUtility.ApplicationWillEnterBackground();

            base.OnPause();
        }

        private void InitAdapter()
        {
            var holdersConfig = new MessageHolders();
            // Incoming and outgoing text messages get custom view holders and layouts.
            holdersConfig.SetIncomingTextConfig(Class.FromType(typeof(CustomIncomingTopicTextMessageViewHolder)), Resource.Layout.item_custom_incoming_text_message);
            holdersConfig.SetOutcomingTextConfig(Class.FromType(typeof(CustomOutcomingTextMessageViewHolder)), Resource.Layout.item_custom_outcoming_text_message);
            messagesAdapter = new MessagesListAdapter(senderId, holdersConfig, null);
            messagesAdapter.SetLoadMoreListener(this);
            messagesAdapter.EnableSelectionMode(this);
            messagesAdapter.SetDateHeadersFormatter(this);
            // With reverse set to true, the list is reversed before it is appended.
            messagesAdapter.AddToEnd(ExistingMessages, true);
            messagesList.SetAdapter(messagesAdapter);
        }

        public static List<Message> UpdateChatKitMessages()
        {
            List<Message> NewMessages = new List<Message>();

            foreach (var item in TopicChatPage.TopicMessages)
            {
                var Created = FormatTwelveHourTime(new Java.Util.Date(item.CreatedOn.ToUnixTimeMilliseconds()));
                NewMessages.Add(new Message
                {
                    CreatedAt = Created,
                    Id = item.TopicMessageID.ToString(),
                    Text = item.Content,
                    User = new User
                    {
                        Id = item.CreatedByUserID.ToString(),
                        Name = item.CreatedByName
                    }
                });
            }

            return NewMessages;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // A new, empty collection replaces the shared one, so broadcasts gathered during this
            // screen are not kept afterwards.
            TopicChatPage.BroadcastedMessages = new ObservableCollection<TopicMessage>();
        }

        public virtual void BroadcastedTopicMessageCollectionChangedMethod(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add is handled; removals, replacements and resets change nothing in the
            // adapter.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only the added broadcasts, so earlier ones are not added to the adapter again.
                    foreach (TopicMessage message in e.NewItems)
                    {
                        var created = FormatTwelveHourTime(new Java.Util.Date(message.CreatedOn.ToUnixTimeMilliseconds()));
                        // AddToStart with scroll set to true puts the newest message at the start
                        // of the list and scrolls to it.
                        messagesAdapter.AddToStart(
                            new Message
                            {
                                CreatedAt = created,
                                Id = message.TopicMessageID.ToString(),
                                Text = message.Content,
                                User = new User
                                {
                                    Id = message.CreatedByUserID.ToString(),
                                    Name = message.CreatedByName
                                }
                            }, true);
                    }
                    break;
            }
        }

        public bool OnSubmit(ICharSequence input)
        {
            // Returning true lets the input clear its text while the send continues
            // asynchronously.
            PressedSendButton(input.ToString());

            return true;
        }

        public async void PressedSendButton(string pContent)
        {
            // The flag is set before the send, so it stays set even when the send returns null.
            TopicChatPage.SentAtLeastOneMessage = true;
            TopicMessage topicMessage = await MessageProcessor.Instance.Send_Message(TopicChatPage.TopicID.Value,
                pContent, App.Instance.CurrentUserToken, App.Instance.CurrentUserID, App.Instance.CurrentUser.FullName);
            // On a null result nothing is added, although the typed text has already been cleared.
            if (topicMessage != null) {

                TopicChatPage.Topic.TopicMessages.Add(topicMessage);

                // The shown time is the device's current time, not a time taken from the returned
                // message.
                var Created = FormatTwelveHourTime(new Java.Util.Date());

                messagesAdapter.AddToStart(
                    new Message
                    {
                        CreatedAt = Created,
                        Id = topicMessage.TopicMessageID.ToString(),
                        Text = pContent,
                        User = new User
                        {
                            Id = App.Instance.CurrentUserID.ToString(),
                            Name = App.Instance.CurrentUser.FullName
                        }
                    }, true);
            }
        }

        public void OnLoadMore(int page, int totalitemscount)
        {
            // Loading is skipped while a load is marked as running or when PageKey is null.
            if (IsCurrentlyLoadingMore == false && TopicChatPage.PageKey.HasValue)
            {
                LoadMessages();
            }
        }

        protected void LoadMessages()
        {
            // A zero-delay post runs the load in a later message on the handler's looper instead
            // of inside the adapter's callback.
            new Handler().PostDelayed(async () =>
            {
                IsCurrentlyLoadingMore = true;

                LoadedEarlierMessages = new List<Message>();
                var topic = await TopicProcessor.Instance.Load_EarlierTopicMesssages(TopicChatPage.GroupID.Value, TopicChatPage.TopicID.Value, App.Instance.CurrentUserToken,
                    App.Instance.Tenant.TenantID, TopicChatPage.PageKey.Value);
                // A null topic or an empty page leaves PageKey, the list and the listener
                // unchanged.
                if (topic != null && topic.TopicMessages.Any()) {
                    TopicChatPage.PageKey = topic.LastPageRetrieved;
                    // Messages are sorted oldest first and then reversed by AddToEnd, so for times
                    // 9:00, 9:05, 9:10 the 9:10 message is appended first and 9:00 ends up
                    // furthest from the start.
                    foreach (var item in topic.TopicMessages.OrderBy(x => x.CreatedOn))
                    {
                        var Created = FormatTwelveHourTime(new Java.Util.Date(item.CreatedOn.ToUnixTimeMilliseconds()));
                        LoadedEarlierMessages.Add(new Message
                        {
                            CreatedAt = Created,
                            Id = item.TopicMessageID.ToString(),
                            Text = item.Content,
                            User = new User
                            {
                                Id = item.CreatedByUserID.ToString(),
                                Name = item.CreatedByName
                            }
                        });
                    }

                    messagesAdapter.AddToEnd(LoadedEarlierMessages, true);
                    // Without paging data, the listener is removed so the adapter makes no further
                    // load-more calls.
                    if (topic.PagingData == null)
                    {
                        messagesAdapter.SetLoadMoreListener(null);
                    }
                }

                IsCurrentlyLoadingMore = false;
            }, 0);
        }

        public void OnSelectionChanged(int count)
        {
            this.selectionCount = count;
            // Copy and delete are visible only while at least one message is selected.
            menu.FindItem(Resource.Id.delete).SetVisible(count > 0);
            menu.FindItem(Resource.Id.copy).SetVisible(count > 0);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.menu = menu;
            MenuInflater.Inflate(Resource.Menu.chat_actions_menu, menu);
            // Calling OnSelectionChanged with zero hides both actions as soon as the menu exists.
            OnSelectionChanged(0);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var id = item.ItemId;
            if (id == Resource.Id.copy)
            {
                messagesAdapter.CopySelectedMessagesText(this, GetMessageStringFormatter(), true);
                AppUtils.ShowToast(this, Resources.GetString(Resource.String.copied_message), true);
            }
            else if (id == Resource.Id.delete)
            {
                // DeleteMessages is async void, so this handler returns before any deletion
                // finishes.
                DeleteMessages(messagesAdapter.SelectedMessages);
            }
            return true;
        }

        public override void OnBackPressed()
        {
            // With nothing selected, back pops the Forms modal page without animation and then
            // finishes this activity.
            if (selectionCount == 0)
            {
                Xamarin.Forms.MasterDetailPage masterDetail = App.Instance.MainPage as RootPageAndroidDetail;
                Page detailPage = masterDetail.Detail;
                detailPage.Navigation.PopModalAsync(false);
                base.OnBackPressed();
                
            }
            else
            {
                // With a selection active, back only clears the selection and keeps the activity
                // open.
                messagesAdapter.UnselectAllItems();
            }
        }

        private async void DeleteMessages(System.Collections.IList pSelectedMessages)
        {
            // Deletions run one at a time, each awaited before the next starts.
            foreach (Message message in pSelectedMessages)
            {
                // The row leaves the adapter only when the server deleted the message.
                if (await TopicProcessor.Instance.Delete_TopicMessage(TopicChatPage.TopicID.Value, Guid.Parse(message.Id), App.Instance.CurrentUserToken))
                {
                    messagesAdapter.DeleteById(message.Id);
                }
            }
            // This runs after the loop whether or not each server deletion succeeded.
            DataRefreshUtility.SetLastRefreshDateTime("TopicListPage", DateTime.UtcNow.AddDays(-7));
        }

    }
}
