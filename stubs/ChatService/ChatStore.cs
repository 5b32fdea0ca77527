// Stand-in for the chat service's data and rules (the real service can't be had here): the state
// lives in memory, loaded from Seed/seed.json; every answer is computed from it and the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ChatApp.ChatService
{
	public class ApiError : Exception
	{
		public readonly int Status;

		public ApiError(int status, string message) : base(message)
		{
			Status = status;
		}
	}

	public class Tenant { public Guid TenantID; public string Name, PrimaryColor, SecondaryColor; }

	public class Role
	{
		public Guid RoleID, TenantID;
		public string RoleName;
		public int AuthorityLevel, MinimumAuthorityLevelToDirectMessage;
		public bool CanCreateTopics, CanPinTopics, CanArchiveTopics, CanDeleteTopics, CanDeleteMessages, CanPublishAnnouncements;
	}

	public class User { public Guid UserID, TenantID, RoleID; public string Username, Password, FirstName, LastName; public int DirectMessageTargetStatusID; }

	public class Group { public Guid GroupID, TenantID; public string Name; public List<Guid> Members = new(); }

	public class Msg
	{
		public Guid MessageID, By;
		public DateTime At;
		public string Text;
		public bool IsDeleted;
		public Dictionary<Guid, DateTime> Reads = new();
	}

	/// <summary>A topic or a thread: its messages oldest first; ReadUpTo (seed only) maps a user to how many of the first messages they have read.</summary>
	public class Conversation { public List<Msg> Messages = new(); public Dictionary<Guid, int> ReadUpTo = new(); }

	public class Topic : Conversation { public Guid TopicID, GroupID; public string Name; public bool IsPinned, IsArchived, IsDeleted; }

	public class Thread : Conversation { public Guid ThreadID, TenantID; public List<Guid> Members = new(), ArchivedBy = new(), DeletedBy = new(); }

	public class Attachment { public Guid AttachmentID; public string File, ContentType; }

	public class Announcement
	{
		public Guid AnnouncementID, TenantID, CreatedBy;
		public string Title, Content;
		public bool IsImportant;
		public DateTime CreatedOn;
		public DateTime? EndOn;
		public List<Guid> GroupIDs = new(), ReadBy = new();
		public List<Attachment> Attachments = new();
		public Dictionary<Guid, DateTime> Reads = new();
	}

	public class Session { public string Token, DeviceToken, Ended; public User User; public DateTime Expires; public DeviceInfo Device; }

	public class DeviceInfo { public string DeviceName, DeviceToken, DevicePNSHandle; public int DevicePlatform; }

	public class LoginRequest { public Guid? TenantID; public string Username, Password; public DeviceInfo UserDevice; }

	public class TextBody { public string Name, Content, Title; public Guid AnnouncementID; public bool IsImportant, IsPinned; public DateTime? EndOn; public List<Guid> GroupIDs; }

	public class ChatStore
	{
		public static readonly JsonSerializerOptions Json = new() { IncludeFields = true, PropertyNameCaseInsensitive = true };

		public int TokenLifetimeMinutes = 720, PageSize = 10, MaxUnfilteredTargets = 50;
		/// <summary>The lowest ApiVersion header a sign-in may send.</summary>
		public string MinimumApiVersion = "0.0";
		public List<Tenant> Tenants = new();
		public List<Role> Roles = new();
		public List<User> Users = new();
		public List<Group> Groups = new();
		public List<Topic> Topics = new();
		public List<Thread> Threads = new();
		public List<Announcement> Announcements = new();
		public string FilesFolder;
		[JsonIgnore]
		public Action<IEnumerable<Guid>, string, object[]> Broadcast = (users, method, args) => { };
		private readonly Dictionary<string, Session> sessions = new();

		public static ChatStore Load(string seedPath)
		{
			var store = JsonSerializer.Deserialize<ChatStore>(File.ReadAllText(seedPath), Json);
			store.FilesFolder = Path.GetDirectoryName(Path.GetFullPath(seedPath));
			foreach (var c in store.Topics.Select(t => (t.TopicID, (Conversation)t)).Concat(store.Threads.Select(t => (t.ThreadID, (Conversation)t))))
			{
				var (id, conversation) = c;
				conversation.Messages = conversation.Messages.OrderBy(m => m.At).ToList();
				for (int i = 0; i < conversation.Messages.Count; i++)
				{
					var m = conversation.Messages[i];
					if (m.MessageID == Guid.Empty) m.MessageID = Hash(id, i);
					m.Reads[m.By] = m.At;
					foreach (var read in conversation.ReadUpTo.Where(r => i < r.Value)) m.Reads[read.Key] = m.At;
				}
			}
			foreach (var a in store.Announcements)
				foreach (var u in a.ReadBy) a.Reads[u] = a.CreatedOn;
			return store;
		}

		/// <summary>A stable id made from other ids, for rows the service keys by a pair.</summary>
		public static Guid Hash(params object[] parts) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(string.Join("/", parts))));

		static ApiError NotFound(string what) => new ApiError(404, what + " was not found.");

		#region Sessions

		public object Login(LoginRequest request, string apiVersion)
		{
			if (Version.TryParse(apiVersion, out var version) && version < Version.Parse(MinimumApiVersion))
				throw new ApiError(400, $"The apiversion {apiVersion} is older than {MinimumApiVersion}, the oldest this service takes.");
			var accounts = Users.Where(u => string.Equals(u.Username, request?.Username?.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
			if (accounts.Count == 0 || accounts.Any(u => u.Password != request.Password))
				throw new ApiError(400, "The username or password is incorrect.");
			if (request.TenantID == null && accounts.Count > 1)
				return new { AuthenticatedUser = (object)null, TenantSelectionRequired = true, UserTenants = accounts.Select(u => TenantJson(TenantOf(u))).ToList(), IsVersionError = false };
			var user = request.TenantID == null ? accounts[0] : accounts.FirstOrDefault(u => u.TenantID == request.TenantID)
				?? throw new ApiError(400, "The user does not belong to that tenant.");

			string device = request.UserDevice?.DeviceToken;
			foreach (var other in sessions.Values.Where(s => s.Ended == null && s.User.Username == user.Username && s.DeviceToken != device))
				other.Ended = "The session ended: the user signed in on another device.";
			var session = new Session { Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)), DeviceToken = device, User = user, Device = request.UserDevice, Expires = DateTime.UtcNow.AddMinutes(TokenLifetimeMinutes) };
			sessions[session.Token] = session;
			return new
			{
				AuthenticatedUser = new { user.UserID, UserToken = session.Token, TokenExpirationDate = session.Expires, Tenant = TenantJson(TenantOf(user)) },
				TenantSelectionRequired = false,
				UserTenants = (object)null,
				IsVersionError = false
			};
		}

		public Session Authenticate(string token)
		{
			if (string.IsNullOrEmpty(token) || !sessions.TryGetValue(token, out var session))
				throw new ApiError(401, "A valid UserToken is required.");
			if (session.Ended != null)
				throw new ApiError(401, session.Ended);
			if (session.Expires <= DateTime.UtcNow)
				throw new ApiError(401, "The session has expired.");
			return session;
		}

		/// <summary>The caller; a route that names another user is refused.</summary>
		public static User Me(Session s, Guid userID) => userID == s.User.UserID ? s.User : throw new ApiError(403, "The route names another user.");

		public bool SignOut(Session s)
		{
			s.Ended = "The session was signed out.";
			return true;
		}

		public bool UpdateDevice(Session s, DeviceInfo device)
		{
			s.Device = device ?? throw new ApiError(400, "A device is required.");
			return true;
		}

		public bool IsLive(string token) => sessions.TryGetValue(token, out var s) && s.Ended == null && s.Expires > DateTime.UtcNow;

		#endregion

		#region Users, tenants, groups

		Tenant TenantOf(User u) => Tenants.First(t => t.TenantID == u.TenantID);
		Role RoleOf(User u) => Roles.First(r => r.RoleID == u.RoleID);
		User UserByID(Guid id) => Users.First(u => u.UserID == id);

		static object TenantJson(Tenant t) => new { t.TenantID, t.Name, t.PrimaryColor, t.SecondaryColor };

		object UserJson(User me, User u)
		{
			var role = RoleOf(u);
			var thread = Threads.FirstOrDefault(t => t.Members.Count == 2 && t.Members.Contains(me.UserID) && t.Members.Contains(u.UserID) && me != u);
			return new
			{
				u.UserID, u.FirstName, u.LastName, u.TenantID, TenantName = TenantOf(u).Name, role.RoleName,
				Permissions = new { role.CanCreateTopics, role.CanPinTopics, role.CanArchiveTopics, role.CanDeleteTopics },
				RoleAuthorityLevel = role.AuthorityLevel,
				HasDirectMessageThread = thread != null, DirectMessageThreadID = thread?.ThreadID, u.DirectMessageTargetStatusID
			};
		}

		public object GetUser(Session s, Guid id)
		{
			var u = Users.FirstOrDefault(x => x.UserID == id && x.TenantID == s.User.TenantID) ?? throw NotFound("The user");
			return UserJson(s.User, u);
		}

		public object GetTenant(Session s, Guid id) => id == s.User.TenantID ? TenantJson(TenantOf(s.User)) : throw NotFound("The tenant");

		Group GroupFor(User me, Guid id) => Groups.FirstOrDefault(g => g.GroupID == id && g.Members.Contains(me.UserID)) ?? throw NotFound("The group");

		static object GroupJson(Group g) => new { g.GroupID, g.TenantID, g.Name };

		public object GetGroups(Session s, Guid userID)
		{
			var me = Me(s, userID);
			return Groups.Where(g => g.Members.Contains(me.UserID)).OrderBy(g => g.Name).Select(GroupJson).ToList();
		}

		public object GetGroup(Session s, Guid id) => GroupJson(GroupFor(s.User, id));

		public object GetGroupUsers(Session s, Guid id)
		{
			var g = GroupFor(s.User, id);
			return g.Members.Select(UserByID).OrderBy(u => u.FirstName)
				.Select(u => new { GroupUserID = Hash(g.GroupID, u.UserID), g.GroupID, u.FirstName, u.LastName, RoleOf(u).RoleName }).ToList();
		}

		#endregion

		#region Paging

		/// <summary>
		/// The newest page of the messages older than the page key (all, without one). The key of
		/// the next page is the oldest message returned; no paging data once nothing older is left.
		/// </summary>
		(List<Msg> Items, object Paging) Page(Conversation c, Guid? pageKey, int? count)
		{
			int end = c.Messages.Count;
			if (pageKey != null && (end = c.Messages.FindIndex(m => m.MessageID == pageKey)) < 0)
				throw NotFound("The page");
			var older = c.Messages.Take(end).Where(m => !m.IsDeleted).ToList();
			var items = older.Skip(Math.Max(0, older.Count - (count > 0 ? count.Value : PageSize))).ToList();
			int remaining = older.Count - items.Count;
			object paging = remaining > 0 ? new { PageKey = items[0].MessageID } : null;
			return (items, paging);
		}

		static int Unread(User me, Conversation c) => c.Messages.Count(m => !m.IsDeleted && !m.Reads.ContainsKey(me.UserID));

		static bool MarkRead(User me, IEnumerable<Msg> messages)
		{
			foreach (var m in messages.Where(m => !m.Reads.ContainsKey(me.UserID)))
				m.Reads[me.UserID] = DateTime.UtcNow;
			return true;
		}

		string NameOf(Guid userID)
		{
			var u = UserByID(userID);
			return u.FirstName + " " + u.LastName;
		}

		#endregion

		#region Topics

		Topic TopicFor(User me, Guid id)
		{
			var t = Topics.FirstOrDefault(x => x.TopicID == id && !x.IsDeleted) ?? throw NotFound("The topic");
			GroupFor(me, t.GroupID);
			return t;
		}

		object TopicJson(User me, Topic t, (List<Msg> Items, object Paging) page)
		{
			var role = RoleOf(me);
			return new
			{
				t.TopicID, t.GroupID, t.Name, t.IsPinned, t.IsArchived,
				CanPinTopic = role.CanPinTopics,
				UnreadMessageCount = Unread(me, t), t.IsDeleted, TenantID = me.TenantID, LastPageRetrieved = (Guid?)null,
				TopicMessages = page.Items.Select(m => new
				{
					TopicMessageID = m.MessageID, t.TopicID, Content = m.Text, m.IsDeleted, CreatedOn = m.At, CreatedByUserID = m.By,
					CreatedByName = NameOf(m.By), IsRead = m.Reads.ContainsKey(me.UserID)
				}).ToList(),
				PagingData = page.Paging
			};
		}

		public object GetTopics(Session s, Guid groupID, bool archived)
		{
			var g = GroupFor(s.User, groupID);
			return Topics.Where(t => t.GroupID == g.GroupID && !t.IsDeleted && t.IsArchived == archived).OrderBy(t => t.Name)
				.Select(t => TopicJson(s.User, t, Page(t, null, null))).ToList();
		}

		public object GetTopic(Session s, Guid groupID, Guid topicID, Guid? pageKey, int? count)
		{
			var t = TopicFor(s.User, topicID);
			if (t.GroupID != groupID) throw NotFound("The topic");
			return TopicJson(s.User, t, Page(t, pageKey, count));
		}

		public object GetTopicOfMessage(Session s, Guid userID, Guid messageID)
		{
			var me = Me(s, userID);
			var t = Topics.FirstOrDefault(x => !x.IsDeleted && x.Messages.Any(m => m.MessageID == messageID && !m.IsDeleted)) ?? throw NotFound("The message");
			TopicFor(me, t.TopicID);
			return TopicJson(me, t, (t.Messages.Where(m => m.MessageID == messageID).ToList(), null));
		}

		public object CreateTopic(Session s, Guid groupID, TextBody body)
		{
			var g = GroupFor(s.User, groupID);
			if (!RoleOf(s.User).CanCreateTopics) throw new ApiError(403, "You may not create topics.");
			if (string.IsNullOrWhiteSpace(body?.Name)) throw new ApiError(400, "Please enter a name for the Topic");
			var t = new Topic { TopicID = Guid.NewGuid(), GroupID = g.GroupID, Name = body.Name.Trim(), IsPinned = body.IsPinned && RoleOf(s.User).CanPinTopics };
			Topics.Add(t);
			Broadcast(g.Members.Where(u => u != s.User.UserID), "broadcastNewTopic", new object[] { g.GroupID, t.TopicID });
			return TopicJson(s.User, t, Page(t, null, null));
		}

		Msg MessageFor(User me, Guid topicID, Guid messageID) =>
			TopicFor(me, topicID).Messages.FirstOrDefault(m => m.MessageID == messageID && !m.IsDeleted) ?? throw NotFound("The message");

		public object GetMessage(Session s, Guid topicID, Guid messageID)
		{
			var m = MessageFor(s.User, topicID, messageID);
			return new { m.MessageID, Content = m.Text };
		}

		public object CreateMessage(Session s, Guid topicID, TextBody body)
		{
			var t = TopicFor(s.User, topicID);
			if (t.IsArchived) throw new ApiError(400, "This topic is archived.");
			if (string.IsNullOrWhiteSpace(body?.Content)) throw new ApiError(400, "Please enter a message.");
			var m = new Msg { MessageID = Guid.NewGuid(), By = s.User.UserID, At = DateTime.UtcNow, Text = body.Content };
			m.Reads[m.By] = m.At;
			t.Messages.Add(m);
			Broadcast(Groups.First(g => g.GroupID == t.GroupID).Members.Where(u => u != s.User.UserID), "broadcastNewTopicMessage", new object[] { t.TopicID, m.MessageID });
			return new { m.MessageID, Content = m.Text };
		}

		public bool DeleteMessage(Session s, Guid topicID, Guid messageID)
		{
			var m = MessageFor(s.User, topicID, messageID);
			if (m.By != s.User.UserID && !RoleOf(s.User).CanDeleteMessages) throw new ApiError(403, "You may not delete this message.");
			return m.IsDeleted = true;
		}

		public bool PinTopic(Session s, Guid topicID)
		{
			var t = TopicFor(s.User, topicID);
			if (!RoleOf(s.User).CanPinTopics) throw new ApiError(403, "You may not pin topics.");
			t.IsPinned = !t.IsPinned;
			return true;
		}

		public bool ArchiveTopic(Session s, Guid topicID)
		{
			var t = TopicFor(s.User, topicID);
			if (!RoleOf(s.User).CanArchiveTopics) throw new ApiError(403, "You may not archive topics.");
			return t.IsArchived = true;
		}

		public bool ReadTopic(Session s, Guid topicID) => MarkRead(s.User, TopicFor(s.User, topicID).Messages);

		public bool DeleteTopic(Session s, Guid topicID)
		{
			var t = TopicFor(s.User, topicID);
			if (!RoleOf(s.User).CanDeleteTopics) throw new ApiError(403, "You may not delete topics.");
			return t.IsDeleted = true;
		}

		#endregion

		#region Direct messages

		bool CanMessage(User me, User u) =>
			u.DirectMessageTargetStatusID == 0 && u.TenantID == me.TenantID && RoleOf(u).AuthorityLevel >= RoleOf(me).MinimumAuthorityLevelToDirectMessage;

		Thread ThreadFor(User me, Guid id) => Threads.FirstOrDefault(t => t.ThreadID == id && t.Members.Contains(me.UserID)) ?? throw NotFound("The conversation");

		object ThreadJson(User me, Thread t, (List<Msg> Items, object Paging) page) => new
		{
			DirectMessageThreadID = t.ThreadID,
			Users = t.Members.Where(id => id != me.UserID).Select(UserByID).Select(u => new
			{
				DirectMessageThreadUserID = Hash(t.ThreadID, u.UserID), DirectMessageThreadID = t.ThreadID, u.UserID, u.FirstName, u.LastName, CanDirectMessageUser = CanMessage(me, u)
			}).ToList(),
			DirectMessages = page.Items.Select(m => new
			{
				DirectMessageID = m.MessageID, DirectMessageThreadID = t.ThreadID, Content = m.Text, CreatedOn = m.At, CreatedByUserID = m.By, CreatedByName = NameOf(m.By),
				IsRead = m.Reads.ContainsKey(me.UserID), ReadByOtherUsersCount = m.Reads.Keys.Count(u => u != m.By), ReadByOtherUsersAll = t.Members.Where(u => u != m.By).All(m.Reads.ContainsKey)
			}).ToList(),
			LastPageRetrieved = (Guid?)null, PagingData = page.Paging, t.TenantID, IsArchived = t.ArchivedBy.Contains(me.UserID)
		};

		public object GetThreads(Session s, Guid userID, bool archived)
		{
			var me = Me(s, userID);
			return Threads.Where(t => t.Members.Contains(me.UserID) && !t.DeletedBy.Contains(me.UserID) && t.ArchivedBy.Contains(me.UserID) == archived)
				.OrderByDescending(t => t.Messages.Count > 0 ? t.Messages[^1].At : DateTime.MinValue)
				.Select(t => ThreadJson(me, t, Page(t, null, null))).ToList();
		}

		public object GetThread(Session s, Guid userID, Guid threadID, Guid? pageKey, int? count)
		{
			var me = Me(s, userID);
			var t = ThreadFor(me, threadID);
			return ThreadJson(me, t, Page(t, pageKey, count));
		}

		List<Guid> Recipients(User me, List<Guid> userIDs)
		{
			var members = (userIDs ?? new List<Guid>()).Append(me.UserID).Distinct().ToList();
			if (members.Count < 2) throw new ApiError(400, "Please choose at least one recipient.");
			foreach (var id in members.Where(id => id != me.UserID))
			{
				var u = Users.FirstOrDefault(x => x.UserID == id && x.TenantID == me.TenantID) ?? throw NotFound("A recipient");
				if (!CanMessage(me, u)) throw new ApiError(400, $"{u.FirstName} {u.LastName} cannot receive your direct messages.");
			}
			return members;
		}

		public object CreateThread(Session s, Guid userID, List<Guid> userIDs)
		{
			var me = Me(s, userID);
			var members = Recipients(me, userIDs);
			var t = Threads.FirstOrDefault(x => x.TenantID == me.TenantID && x.Members.Count == members.Count && members.All(x.Members.Contains));
			if (t == null)
				Threads.Add(t = new Thread { ThreadID = Guid.NewGuid(), TenantID = me.TenantID, Members = members });
			t.ArchivedBy.Remove(me.UserID);
			t.DeletedBy.Remove(me.UserID);
			return ThreadJson(me, t, Page(t, null, null));
		}

		public object GetDirectMessage(Session s, Guid userID, Guid messageID)
		{
			var me = Me(s, userID);
			var t = Threads.FirstOrDefault(x => x.Members.Contains(me.UserID) && x.Messages.Any(m => m.MessageID == messageID && !m.IsDeleted)) ?? throw NotFound("The message");
			return ThreadJson(me, t, (t.Messages.Where(m => m.MessageID == messageID).ToList(), null));
		}

		public object CreateDirectMessage(Session s, Guid userID, Guid threadID, TextBody body)
		{
			var me = Me(s, userID);
			var t = ThreadFor(me, threadID);
			if (string.IsNullOrWhiteSpace(body?.Content)) throw new ApiError(400, "Please enter a message for the recipient");
			if (!t.Members.Where(u => u != me.UserID).Select(UserByID).All(u => CanMessage(me, u)))
				throw new ApiError(400, "Not every recipient of this conversation can receive your direct messages.");
			var m = new Msg { MessageID = Guid.NewGuid(), By = me.UserID, At = DateTime.UtcNow, Text = body.Content };
			m.Reads[m.By] = m.At;
			t.Messages.Add(m);
			t.ArchivedBy.Clear();
			t.DeletedBy.Clear();
			Broadcast(t.Members.Where(u => u != me.UserID), "broadcastNewDirectMessage", new object[] { m.MessageID, t.ThreadID });
			return ThreadJson(me, t, (new List<Msg> { m }, null));
		}

		/// <summary>Removes the conversation from the caller's lists until a new message arrives in it.</summary>
		public object DeleteThread(Session s, Guid userID, Guid threadID)
		{
			var me = Me(s, userID);
			var t = ThreadFor(me, threadID);
			t.DeletedBy.Add(me.UserID);
			return ThreadJson(me, t, Page(t, null, null));
		}

		public bool ReadThread(Session s, Guid userID, Guid threadID) => MarkRead(Me(s, userID), ThreadFor(s.User, threadID).Messages);

		public bool ArchiveThread(Session s, Guid userID, Guid threadID)
		{
			var t = ThreadFor(Me(s, userID), threadID);
			if (!t.ArchivedBy.Contains(s.User.UserID)) t.ArchivedBy.Add(s.User.UserID);
			return true;
		}

		/// <summary>Members may only be removed here: adding users starts a new conversation.</summary>
		public object UpdateThreadUsers(Session s, Guid userID, Guid threadID, List<Guid> userIDs)
		{
			var me = Me(s, userID);
			var t = ThreadFor(me, threadID);
			var members = (userIDs ?? new List<Guid>()).Append(me.UserID).Distinct().ToList();
			if (members.Any(id => !t.Members.Contains(id))) throw new ApiError(400, "Adding users starts a new conversation.");
			if (members.Count < 2) throw new ApiError(400, "Please choose at least one recipient.");
			t.Members = members;
			return ThreadJson(me, t, Page(t, null, null));
		}

		public object GetTargets(Session s, Guid userID, string searchTerm, Guid? groupID, Guid? roleID)
		{
			var me = Me(s, userID);
			int minimum = RoleOf(me).MinimumAuthorityLevelToDirectMessage;
			var targets = Users.Where(u => u.TenantID == me.TenantID && u.UserID != me.UserID && RoleOf(u).AuthorityLevel >= minimum);
			if (!string.IsNullOrWhiteSpace(searchTerm))
				targets = targets.Where(u => (u.FirstName + " " + u.LastName).Contains(searchTerm.Trim(), StringComparison.OrdinalIgnoreCase));
			if (groupID != null)
			{
				var g = Groups.FirstOrDefault(x => x.GroupID == groupID && x.TenantID == me.TenantID) ?? throw NotFound("The group");
				targets = targets.Where(u => g.Members.Contains(u.UserID));
			}
			if (roleID != null)
				targets = targets.Where(u => u.RoleID == roleID);
			var list = targets.OrderBy(u => u.FirstName).ThenBy(u => u.LastName).ToList();
			bool searchTermRequired = string.IsNullOrWhiteSpace(searchTerm) && groupID == null && roleID == null && list.Count > MaxUnfilteredTargets;
			return new { SearchTermRequired = searchTermRequired, Targets = searchTermRequired ? new List<object>() : list.Select(u => UserJson(me, u)).ToList() };
		}

		public object GetTargetGroupsAndRoles(Session s, Guid userID)
		{
			var me = Me(s, userID);
			int minimum = RoleOf(me).MinimumAuthorityLevelToDirectMessage;
			return new
			{
				TargetableLocations = Groups.Where(g => g.TenantID == me.TenantID).Select(GroupJson).ToList(),
				TargetableRoles = Roles.Where(r => r.TenantID == me.TenantID && r.AuthorityLevel >= minimum).Select(r => new { r.RoleID, r.RoleName, r.AuthorityLevel }).ToList()
			};
		}

		#endregion

		#region Announcements

		IEnumerable<Guid> Audience(Announcement a) => Users.Where(u => u.TenantID == a.TenantID
			&& (a.GroupIDs.Count == 0 || Groups.Any(g => a.GroupIDs.Contains(g.GroupID) && g.Members.Contains(u.UserID)))).Select(u => u.UserID);

		Announcement AnnouncementFor(User me, Guid id) =>
			Announcements.FirstOrDefault(a => a.AnnouncementID == id && Audience(a).Contains(me.UserID)) ?? throw NotFound("The announcement");

		static object AttachmentJson(Announcement a, Attachment f, string baseUrl) => new
		{
			f.AttachmentID, a.AnnouncementID, AttachmentFileName = f.File, AzureFileURL = $"{baseUrl}files/{f.AttachmentID}/{Uri.EscapeDataString(f.File)}"
		};

		object AnnouncementJson(User me, Announcement a, string baseUrl) => new
		{
			a.AnnouncementID, a.TenantID, a.Title, a.Content, a.IsImportant, IsArchived = false, IsDeleted = false, a.CreatedOn, CreatedByDisplayName = NameOf(a.CreatedBy),
			IsRead = a.Reads.ContainsKey(me.UserID), Attachments = a.Attachments.Select(f => AttachmentJson(a, f, baseUrl)).ToList()
		};

		public object GetAnnouncements(Session s, Guid userID, string baseUrl)
		{
			var me = Me(s, userID);
			return Announcements.Where(a => a.CreatedOn <= DateTime.UtcNow && (a.EndOn == null || a.EndOn > DateTime.UtcNow) && Audience(a).Contains(me.UserID))
				.OrderByDescending(a => a.CreatedOn).Select(a => AnnouncementJson(me, a, baseUrl)).ToList();
		}

		public bool ReadAnnouncement(Session s, Guid id)
		{
			AnnouncementFor(s.User, id).Reads.TryAdd(s.User.UserID, DateTime.UtcNow);
			return true;
		}

		public object GetAttachment(Session s, Guid id, string baseUrl)
		{
			var a = Announcements.FirstOrDefault(x => x.Attachments.Any(f => f.AttachmentID == id)) ?? throw NotFound("The attachment");
			AnnouncementFor(s.User, a.AnnouncementID);
			return AttachmentJson(a, a.Attachments.First(f => f.AttachmentID == id), baseUrl);
		}

		/// <summary>The file behind an AzureFileURL: anyone holding the link may download it, as with a storage link.</summary>
		public (string Path, string ContentType, string Name) GetFile(Guid id)
		{
			var f = Announcements.SelectMany(a => a.Attachments).FirstOrDefault(x => x.AttachmentID == id) ?? throw NotFound("The file");
			return (Path.Combine(FilesFolder, f.File), f.ContentType, f.File);
		}

		/// <summary>The replacement's own route for staff: publishes a new announcement, or changes one (then unread again).</summary>
		public object PublishAnnouncement(Session s, TextBody body, string baseUrl)
		{
			var me = s.User;
			if (!RoleOf(me).CanPublishAnnouncements) throw new ApiError(403, "You may not publish announcements.");
			if (string.IsNullOrWhiteSpace(body?.Title)) throw new ApiError(400, "Please enter a title for the announcement.");
			var groups = body.GroupIDs ?? new List<Guid>();
			if (groups.Any(id => !Groups.Any(g => g.GroupID == id && g.TenantID == me.TenantID))) throw NotFound("A group");
			var a = Announcements.FirstOrDefault(x => x.AnnouncementID == body.AnnouncementID && x.TenantID == me.TenantID);
			if (a == null)
				Announcements.Add(a = new Announcement { AnnouncementID = Guid.NewGuid(), TenantID = me.TenantID, CreatedBy = me.UserID, CreatedOn = DateTime.UtcNow });
			a.Title = body.Title.Trim();
			a.Content = body.Content;
			a.IsImportant = body.IsImportant;
			a.EndOn = body.EndOn;
			a.GroupIDs = groups;
			a.Reads.Clear();
			Broadcast(Audience(a).Where(u => u != me.UserID), "broadcastNewUpdatedAnnouncement", new object[] { a.AnnouncementID });
			return AnnouncementJson(me, a, baseUrl);
		}

		#endregion
	}
}
