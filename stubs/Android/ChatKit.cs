// Stand-in for the ChatKit binding (Com.Stfalcon.Chatkit.*): MessagesList shows the rows that
// MessagesListAdapter binds through the configured holder classes (newest message first, a date
// header after each day), with selection by long click, copy, delete and load-more on scrolling to
// the oldest row; MessageInput hands its text to the input listener.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Com.Stfalcon.Chatkit.Commons;
using Com.Stfalcon.Chatkit.Commons.Models;
using Com.Stfalcon.Chatkit.Utils;
using Java.Util;

namespace Com.Stfalcon.Chatkit.Commons
{
	public interface IImageLoader { }
}

namespace Com.Stfalcon.Chatkit.Commons.Models
{
	public interface IUser
	{
		string Id { get; }

		string Name { get; }
	}

	public interface IMessage
	{
		string Id { get; }

		string Text { get; }

		IUser User { get; }

		Date CreatedAt { get; }
	}
}

namespace Com.Stfalcon.Chatkit.Utils
{
	public static class DateFormatter
	{
		public static bool IsToday(Date date) => date.Local.Date == DateTime.Today;

		public static bool IsYesterday(Date date) => date.Local.Date == DateTime.Today.AddDays(-1);

		public static string Format(Date date, string pattern) => new Android.Icu.Text.SimpleDateFormat(pattern).Format(date);

		public interface IFormatter
		{
			string Format(Date date);
		}
	}
}

namespace Com.Stfalcon.Chatkit.Messages
{
	public class MessageHolders : Java.Lang.Object
	{
		internal (Type Holder, int Layout) Incoming, Outcoming;

		public void SetIncomingTextConfig(Java.Lang.Class holder, int layout) => Incoming = (holder.Type, layout);

		public void SetOutcomingTextConfig(Java.Lang.Class holder, int layout) => Outcoming = (holder.Type, layout);

		public abstract class BaseMessageViewHolder : Java.Lang.Object
		{
			protected BaseMessageViewHolder(View itemView) { ItemView = itemView; }

			public View ItemView { get; }

			/// <summary>
			/// OnBind is empty and the incoming and outgoing text holders below do not override it,
			/// so this stub binds neither author nor text to a row, unlike ChatKit, whose text
			/// holders set the bubble and the message text.
			/// </summary>
			public virtual void OnBind(Java.Lang.Object message) { }
		}

		public class IncomingTextMessageViewHolder : BaseMessageViewHolder
		{
			public IncomingTextMessageViewHolder(View itemView) : base(itemView) { }
		}

		public class OutcomingTextMessageViewHolder : BaseMessageViewHolder
		{
			public OutcomingTextMessageViewHolder(View itemView) : base(itemView) { }
		}
	}

	public class MessagesListAdapter : Java.Lang.Object
	{
		readonly string senderId;
		readonly MessageHolders holders;
		readonly List<IMessage> messages = new List<IMessage>();
		readonly List<IMessage> selected = new List<IMessage>();
		ISelectionListener selectionListener;
		IOnLoadMoreListener loadMoreListener;
		DateFormatter.IFormatter dateFormatter;
		int loadedPages;

		internal MessagesList List { get; set; }

		/// <summary>
		/// The image loader is ignored in this stub, unlike ChatKit, whose adapter uses it to load
		/// avatars and images.
		/// </summary>
		public MessagesListAdapter(string senderId, MessageHolders holders, IImageLoader imageLoader)
		{
			this.senderId = senderId;
			this.holders = holders;
		}

		public System.Collections.IList SelectedMessages => selected.ToList();

		/// <summary>
		/// The scroll flag is ignored in this stub, unlike ChatKit, which scrolls the list to the
		/// new message when it is true.
		/// </summary>
		public void AddToStart(Java.Lang.Object message, bool scroll)
		{
			messages.Insert(0, (IMessage)message);
			List?.Bind();
		}

		/// <summary>Adds older messages after the oldest; reverse turns an oldest-first list round.</summary>
		public void AddToEnd(System.Collections.IList list, bool reverse)
		{
			var older = list.Cast<IMessage>().ToList();
			if (reverse)
				older.Reverse();
			messages.AddRange(older);
			List?.Bind();
		}

		public void DeleteById(string id)
		{
			messages.RemoveAll(m => m.Id == id);
			if (selected.RemoveAll(m => m.Id == id) > 0)
				selectionListener?.OnSelectionChanged(selected.Count);
			List?.Bind();
		}

		public void EnableSelectionMode(ISelectionListener listener) => selectionListener = listener;

		public void UnselectAllItems()
		{
			selected.Clear();
			selectionListener?.OnSelectionChanged(0);
			List?.Bind();
		}

		public void SetLoadMoreListener(IOnLoadMoreListener listener) => loadMoreListener = listener;

		public void SetDateHeadersFormatter(DateFormatter.IFormatter formatter) => dateFormatter = formatter;

		/// <summary>Puts the selected messages' text on the clipboard, one paragraph each.</summary>
		public void CopySelectedMessagesText(Context context, IFormatter formatter, bool deselect)
		{
			((ClipboardManager)context.GetSystemService(Context.ClipboardService)).Text =
				string.Join("\n\n", selected.Select(m => formatter.Format((Java.Lang.Object)m)));
			if (deselect)
				UnselectAllItems();
		}

		internal void LoadMore() => loadMoreListener?.OnLoadMore(++loadedPages, messages.Count);

		internal IEnumerable<View> Rows(Context context)
		{
			for (int i = 0; i < messages.Count; i++)
			{
				var message = messages[i];
				var (holderType, layout) = message.User?.Id == senderId ? holders.Outcoming : holders.Incoming;
				var row = LayoutInflater.Inflate(context, layout);
				((MessageHolders.BaseMessageViewHolder)Activator.CreateInstance(holderType, row)).OnBind((Java.Lang.Object)message);
				row.Selected = selected.Contains(message);
				row.LongClick += (s, e) => Toggle(row, message);
				row.Click += (s, e) => { if (selected.Count > 0) Toggle(row, message); };
				yield return row;
				// With no date headers formatter set, this throws in this stub, while ChatKit
				// falls back to its own date format.
				if (i == messages.Count - 1 || messages[i + 1].CreatedAt.Local.Date != message.CreatedAt.Local.Date)
					yield return new TextView(context) { Text = dateFormatter.Format(message.CreatedAt) };
			}
		}

		void Toggle(View row, IMessage message)
		{
			if (selectionListener == null)
				return;
			row.Selected = !selected.Remove(message);
			if (row.Selected)
				selected.Add(message);
			selectionListener.OnSelectionChanged(selected.Count);
		}

		public interface IFormatter
		{
			string Format(Java.Lang.Object message);
		}

		public interface IOnLoadMoreListener
		{
			void OnLoadMore(int page, int totalItemsCount);
		}

		public interface ISelectionListener
		{
			void OnSelectionChanged(int count);
		}
	}

	public class MessagesList : ViewGroup
	{
		MessagesListAdapter adapter;

		public MessagesList(Context context) : base(context) { }

		public void SetAdapter(MessagesListAdapter adapter)
		{
			this.adapter = adapter;
			adapter.List = this;
			Bind();
		}

		/// <summary>The user scrolls to the row at position; reaching the oldest row loads more.</summary>
		public void ScrollToPosition(int position)
		{
			if (adapter != null && position >= ChildCount - 1)
				adapter.LoadMore();
		}

		/// <summary>
		/// Every change rebuilds all rows in this stub, while ChatKit's RecyclerView adapter
		/// updates only the items that changed.
		/// </summary>
		internal void Bind()
		{
			RemoveAllViews();
			foreach (var row in adapter.Rows(Context))
				AddView(row);
		}
	}

	public class MessageInput : ViewGroup
	{
		IInputListener listener;

		public MessageInput(Context context) : base(context)
		{
			AddView(InputEditText = new EditText(context));
			AddView(Button = new ImageView(context));
			Button.Click += (s, e) =>
			{
				if (!string.IsNullOrWhiteSpace(InputEditText.Text) && listener != null && listener.OnSubmit(new Java.Lang.String(InputEditText.Text)))
					InputEditText.Text = "";
			};
		}

		public EditText InputEditText { get; }

		public ImageView Button { get; }

		public void SetInputListener(IInputListener listener) => this.listener = listener;

		public interface IInputListener
		{
			bool OnSubmit(Java.Lang.ICharSequence input);
		}
	}
}
