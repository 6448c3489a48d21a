// Stand-in for the native plug-ins' notification service (namespace VoxelBusters.NativePlugins):
// local notifications are kept, not shown by a device; scheduling one prints
// "[Notification] <text> at <fire time>" and replaces the one scheduled before.
using System;
using System.Collections;
using System.Globalization;

namespace VoxelBusters.NativePlugins
{
	[Flags]
	public enum NotificationType
	{
		None = 0,
		Badge = 1,
		Sound = 2,
		Alert = 4
	}

	public enum eNotificationRepeatInterval
	{
		NONE
	}

	public class CrossPlatformNotification
	{
		public class iOSSpecificProperties
		{
			public bool HasAction { get; set; }
			public string AlertAction { get; set; }
		}

		public class AndroidSpecificProperties
		{
			public string ContentTitle { get; set; }
			public string TickerText { get; set; }
			public string LargeIcon { get; set; }
		}

		public string AlertBody { get; set; }
		public DateTime FireDate { get; set; }
		public eNotificationRepeatInterval RepeatInterval { get; set; }
		public IDictionary UserInfo { get; set; }
		public string SoundName { get; set; }
		public iOSSpecificProperties iOSProperties { get; set; }
		public AndroidSpecificProperties AndroidProperties { get; set; }
	}

	public class NotificationService
	{
		int lastId;

		public NotificationType RegisteredTypes { get; private set; }

		/// <summary>The notification waiting to fire, or null.</summary>
		public CrossPlatformNotification ScheduledNotification { get; private set; }

		public void RegisterNotificationTypes(NotificationType types)
		{
			RegisteredTypes = types;
		}

		public void CancelAllLocalNotification()
		{
			ScheduledNotification = null;
		}

		/// <summary>Keeps the notification in place of any earlier one; returns its id.</summary>
		public string ScheduleLocalNotification(CrossPlatformNotification notification)
		{
			ScheduledNotification = notification;
			lastId++;
			Console.WriteLine("[Notification] " + notification.AlertBody + " at " + notification.FireDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
			return lastId.ToString(CultureInfo.InvariantCulture);
		}
	}

	public static class NPBinding
	{
		static readonly NotificationService notificationService = new NotificationService();

		public static NotificationService NotificationService
		{
			get { return notificationService; }
		}
	}
}
