namespace Match
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Yuzu;
    using Lime;
    using Exception = System.Exception;
    using Task = System.Threading.Tasks.Task;

    public static class LocalNotifications
    {
        private static object lockObjectForWorkQueue = new object();
        private static Queue<Action> workQueue = new Queue<Action>();
        private static bool processingQueue = false;

        public static ScheduleNotificationDelegate ScheduleNotification;

        private static void EnqueueWork(Action action, bool wait = false)
        {
            var waitHandle = new ManualResetEvent(!wait);
            lock (lockObjectForWorkQueue)
            {
                Logger.Write("[Notifications]: Enqueue : {0}", workQueue.Count);
                workQueue.Enqueue(() =>
                {
                    action.SafeInvoke();
                    if (wait)
                    {
                        waitHandle.Set();
                    }
                });
                if (!processingQueue)
                {
                    processingQueue = true;
                    var task = Task.Run(() =>
                    {
                        while (true)
                        {
                            Action a;
                            lock (lockObjectForWorkQueue)
                            {
                                Logger.Write("[Notifications]: Dequeue : {0}", workQueue.Count);
                                if (!workQueue.TryDequeue(out a))
                                {
                                    processingQueue = false;
                                    break;
                                }
                            }
                            a.SafeInvoke();
                        }
                    });
                }
            }
            Logger.Write("[Notifications]: Waiting {0}", wait);
            waitHandle.WaitOne();
            Logger.Write("[Notifications]: Wait complete");
        }

        public static void RegisterForNotifications()
        {
            #if DEBUG
            Logger.Write("Registering notification sender");
            #endif

            The.ApplicationData.AskedForPushNotifications = true;
        }

        public static void Schedule()
        {
            Schedule(false);
        }

        public enum NotificationKind
        {
            AnyNotification,
            AllLivesRestored,
            DailyRewardNotifications,
        }

        public class NotificationData
        {
            [YuzuMember]
            public int Id;

            [YuzuMember]
            public DateTime Time;
        }

        public class NotificationStats
        {
            [YuzuMember]
            public List<NotificationData> SentNotifications = new List<NotificationData>();

            [YuzuMember]
            public Dictionary<int, int> NotificationDismissCount = new Dictionary<int, int>();

            [YuzuMember]
            public Dictionary<int, bool> EnabledByUser = new Dictionary<int, bool>();

            public bool IsAnyNotificationEnabledByUser()
            {
                return EnabledByUser.Count(kv => kv.Value) > 0;
            }

            public bool DidAskForNotification(NotificationKind kind)
            {
                switch (kind)
                {
                    case NotificationKind.AnyNotification:
                        return EnabledByUser.ContainsKey(-1);
                    case NotificationKind.AllLivesRestored:
                        return EnabledByUser.ContainsKey(351);
                    case NotificationKind.DailyRewardNotifications:
                        return EnabledByUser.ContainsKey(4433) && EnabledByUser.ContainsKey(4434);
                    default:
                        throw new InvalidOperationException();
                }
            }
        };

        public static bool AreNotificationsDisabled()
        {
            return !The.ApplicationData.ShowNotifications;
        }

        public static bool IsNotificationDisabled(int id)
        {
            var stats = The.ApplicationData.NotificationStats;
            if (!stats.NotificationDismissCount.ContainsKey(id))
            {
                stats.NotificationDismissCount.Add(id, 0);
            }
            if (stats.NotificationDismissCount[id] >= The.Config.DismissCountToDisableNotification)
            {
                return true;
            }
            if (stats.EnabledByUser.ContainsKey(id))
            {
                if (!stats.EnabledByUser[id])
                {
                    return true;
                }
            }
            return false;
        }

        public static void Schedule(bool speedup, bool wait = false)
        {
            EnqueueWork(() =>
            {
                Func<int, int> toTriggerTime = secs => speedup?10:secs;
                try
                {
                    if (AreNotificationsDisabled())
                    {
                        return;
                    }
                    if (The.Progress.IsUnderage() && !The.Config.UnderAgeGateNotifications)
                    {
                        return;
                    }
                    Print();
                    var stats = The.ApplicationData.NotificationStats;
                    stats.SentNotifications.Clear();
                    Enumerate(speedup, (message, seconds, id) =>
                    {
                        if (IsNotificationDisabled(id))
                        {
                            return;
                        }
                        stats.SentNotifications.Add(new NotificationData { Id = id, Time = DateTime.Now.AddSeconds(seconds) });
                        ScheduleNotification(message, toTriggerTime(seconds), id);
                    });
                }
                catch (Exception e)
                {
                }
            },wait);
        }

        private static void UpdateStats()
        {
            EnqueueWork(() =>
            {
                var stats = The.ApplicationData.NotificationStats;
                foreach (var data in stats.SentNotifications)
                {
                    if (DateTime.Now - data.Time > TimeSpan.FromMinutes(The.Config.NotificationExpireMinutes))
                    {
                        stats.NotificationDismissCount[data.Id]++;
                    }
                    else
                    {
                        stats.NotificationDismissCount[data.Id] = 0;
                    }
                }
            });
        }

        public static void OnWindowActivated()
        {
            CancelAll();
            UpdateStats();
        }

        public static void CancelAll()
        {
        }

        public static void Print()
        {
            EnqueueWork(() =>
            {
                Logger.Write("===== Local Notifications: =====");
                Enumerate(false, (message, seconds, id) =>
                {
                    Logger.Write("{0} - {1}", Toolbox.GetFormattedTime(new TimeSpan(0, 0, seconds), true), message);
                });
                Logger.Write("================================");
            }); 
        }

        public static void Enumerate(bool isCheat, Action<string, int, int> notificationHandler)
        {
            // Уведомления всегда отсчитываются от серверного времени
            var serverTimeNow = TimeServer.GetTime();
            const int isCheatOffset = 100;
            Func<int, int, int, int> calculateSecondsFromNow = (s, notEarlierBeforeSeconds, notLatePastSeconds) =>
            {
                return The.ApplicationData.SessionHistory.CalcComfySecondsForNotification(s, notEarlierBeforeSeconds, notLatePastSeconds);
            };

            // передалась жизнь — вернуться, чтобы играть
            var lifeRestoreSTN = The.Progress.GetSecondsUntilAllLivesRestored();
            if (lifeRestoreSTN > 0)
            {
                notificationHandler("[351]Your lives are fully restored. Let's travel!".Localize(), lifeRestoreSTN, 351 + (isCheat ? isCheatOffset : 0));
            }

            // уведомления "вернуться, потому что ты нужен"
            // мы пытаемся сделать так, чтобы этот цикл уведомлений попадал на разные дни
            var notEarlierBeforeComfy = (int)TimeSpan.FromDays(1).TotalSeconds;
            if (The.Config.FirstReturnNotificationTime > 0)
            {
                notificationHandler("[404]Come back and continue your fantastic travel!".Localize(), calculateSecondsFromNow(The.Config.FirstReturnNotificationTime, notEarlierBeforeComfy, notEarlierBeforeComfy), 404 + (isCheat ? isCheatOffset + 1 : 0));
            }

            if (The.Config.SecondReturnNotificationTime > 0)
            {
                notificationHandler("[405]The city needs you! Come back and continue your journey!".Localize(), calculateSecondsFromNow(The.Config.SecondReturnNotificationTime, notEarlierBeforeComfy, notEarlierBeforeComfy), 405 + (isCheat ? isCheatOffset + 1 : 0));
            }

            if (The.Config.ThirdReturnNotificationTime > 0)
            {
                notificationHandler("[406]We have a lot of stuff for you! Continue your travel!".Localize(), calculateSecondsFromNow(The.Config.ThirdReturnNotificationTime, notEarlierBeforeComfy, notEarlierBeforeComfy), 406 + (isCheat ? isCheatOffset + 1 : 0));
            }
        }

        internal static void OnSessionStart()
        {
            EnqueueWork(() =>
            {
                #if DEBUG
                Logger.Write("[Notifications]: Register session now");
                #endif
                The.ApplicationData.SessionHistory.RegisterSessionNow();
            });
        }

        internal static bool IsConfirmDialogNeeded(NotificationKind kind)
        {
            return !The.ApplicationData.NotificationStats.IsAnyNotificationEnabledByUser() &&
                   !The.ApplicationData.NotificationStats.DidAskForNotification(kind);
        }

        public class SessionHistory
        {
            [YuzuMember]
            public List<List<DateTime>> History;

            public SessionHistory()
            {
                History = new List<List<DateTime>>();
                for (var day = DayOfWeek.Sunday; day <= DayOfWeek.Saturday; day++)
                {
                    History.Add(new List<DateTime>());
                }
            }

            private void CleanObsoleteEntries()
            {
                var now = TimeServer.GetTime().ToLocalTime();
                foreach (var dayHistory in History)
                {
                    // Мы не можем ориентироваться на недели, потому что на основании сессий рассчитываются точки, куда будет смещено оповещение
                    dayHistory.RemoveAll(dt => (now - dt).Days > The.Config.SessionHistoryExpireInterval);
                }
            }

            public void Clear()
            {
                foreach (var dayHistory in History)
                {
                    dayHistory.Clear();
                }
            }

            public void RegisterSessionNow(bool dontClean = false)
            {
                if (!dontClean)
                {
                    CleanObsoleteEntries();
                }
                var now = TimeServer.GetTime().ToLocalTime();
                var dayHistory = History[(int)now.DayOfWeek];
                var dtIndex = 0;
                // Сортировка по times of day.
                for (var i = 0; i < dayHistory.Count; i++)
                {
                    if (now < dayHistory[i])
                    {
                        dtIndex = i;
                        break;
                    }
                }
                History[(int)now.DayOfWeek].Insert(dtIndex, now);
            }

            public int CalcComfySecondsForNotification(int secondsFromNow, int notEarlierBeforeSeconds = -1, int notLatePastSeconds = -1)
            {
                if (!The.Config.PersonalizedNotificationsEnabled)
                {
                    return secondsFromNow;
                }
                var dtNow = TimeServer.GetTime().ToLocalTime();
                var dtNotification = TimeServer.GetTime().ToLocalTime() + TimeSpan.FromSeconds(secondsFromNow);
                double minSeconds = double.MaxValue;
                var dtResult = dtNotification;
                Action<DateTime, int> checkIfSuiltableDate = (dt, dayOffset) =>
                {
                    var dtCandidate = dtNotification.Date + new TimeSpan(dayOffset, dt.Hour, dt.Minute, dt.Second);
                    var deltaSeconds = (dtCandidate - dtNotification).TotalSeconds;
                    var deltaSecondsAbs = Math.Abs(deltaSeconds);
                    if ((notEarlierBeforeSeconds >= 0 && deltaSeconds < 0.0 && deltaSecondsAbs > notEarlierBeforeSeconds) ||
                       (notLatePastSeconds >= 0 && deltaSeconds > 0.0 && deltaSecondsAbs > notLatePastSeconds))
                    {
                    }
                    else if (deltaSecondsAbs < minSeconds)
                    {
                        minSeconds = deltaSecondsAbs;
                        dtResult = dtCandidate;
                    }
                };
                for (var dayOffset = -6; dayOffset <= 6; dayOffset++)
                {
                    var historyIndex = ((int)dtNotification.DayOfWeek + dayOffset + 7) % 7;
                    foreach (var dt in History[historyIndex])
                    {
                        checkIfSuiltableDate(dt, dayOffset);
                    }
                }
                if (minSeconds == double.MaxValue)
                {
                    // Не удалось найти удобное время. Поищем хоть что-то:
                    for (var dayOffset = -1; dayOffset <= 1; dayOffset++)
                    {
                        foreach (var dayHistory in The.ApplicationData.SessionHistory.History)
                        {
                            foreach (var dt in dayHistory)
                            {
                                checkIfSuiltableDate(dt, dayOffset);
                            }
                        }
                    }
                }
                return (int)(dtResult - dtNow).TotalSeconds;
            }

            public static SessionHistory GenerateSessionHistoryFixture(int dayCount, int dayOffset)
            {
                var history = new SessionHistory();
                for (int day = 0; day < dayCount; day++)
                {
                    var sessionCount = Mathf.RandomInt(2, 4);
                    for (int session = 0; session < sessionCount; session++)
                    {
                        var time = TimeServer.GetTime().ToLocalTime();
                        time -= TimeSpan.FromDays(day - dayOffset); // Сдвиг дня
                        time -= new TimeSpan(time.Hour, time.Minute, time.Second); // Сброс времени к полночи
                        time += new TimeSpan(Mathf.RandomInt(8, 23), Mathf.RandomInt(0, 60), Mathf.RandomInt(0, 60)); // Сдвиг на случайное время
                        history.History[(int)time.DayOfWeek].Add(time);
                    }
                }
                return history;
            }
        }

        public class SessionHistoryDialog : Dialog
        {
            public SessionHistoryDialog() : base("Shell/Alert", "Show", Layer.Dialog)
            {
                var formatString = "dd.MM.yyyy HH:mm:ss";
                foreach (var widget in Root["Dialog"].Nodes.Cast<Widget>())
                {
                    widget.Visible = false;
                }
                Root["BtnOk"].Clicked = Close;
                Root["BtnOk"].Visible = true;

                const int fontSize = 20;
                var font = FontPool.Instance[null];
                var dx = 10f;
                var dy = 0f;

                Action<string> println = (text) =>
                {
                    var size = font.MeasureTextLine(text, fontSize);
                    RendererWrapper.Current.DrawTextLine(font, new Vector2(dx, dy), text, Color4.White, fontSize, 0, text.Length);
                    dy += size.Y + 5.0f;
                };
                Root.CompoundPostPresenter.Add(new DelegatePresenter<Widget>(w =>
                {
                    w.PrepareRendererState();
                    dx = 10.0f;
                    dy = 0.0f;
                    var maxDy = 0.0f;
                    foreach (var day in Enum.GetValues(typeof(DayOfWeek)))
                    {
                        dy = 10.0f;
                        println(day.ToString());
                        foreach (var dt in The.ApplicationData.SessionHistory.History[(int)day])
                        {
                            println(dt.ToString(formatString));
                        }
                        if (dy > maxDy)
                        {
                            maxDy = dy;
                        }
                        dx += 120.0f;
                    }
                    dx = 0.0f;
                    dy = maxDy;
                    println($"Server Time Now: {TimeServer.GetTime().ToLocalTime().ToString(formatString)} (with cheat), {TimeServer.GetTime(true).ToLocalTime().ToString(formatString)} (without cheat)");
                    dy += 30.0f;

                    if (LocalNotifications.AreNotificationsDisabled())
                    {
                        println("Notifications are disabled");
                    }
                    else
                    {
                        var stats = The.ApplicationData.NotificationStats;
                        LocalNotifications.Enumerate(false, (message, seconds, id) =>
                        {
                            var enabledStatus = LocalNotifications.IsNotificationDisabled(id) ? "disabled" : "enabled";
                            var dismissCount = 0;
                            if (stats.NotificationDismissCount.ContainsKey(id))
                            {
                                dismissCount = stats.NotificationDismissCount[id];
                            }
                            var userStat = "not set";
                            if (stats.EnabledByUser.ContainsKey(id))
                            {
                                userStat = stats.EnabledByUser[id] ? "enabled" : "disabled";
                            }
                            println(string.Format("[{0}] [dismiss: {1}] [user: {2}] {3}, {4},  - [{5}]  {6}", enabledStatus, dismissCount, userStat, Toolbox.GetFormattedTime(new TimeSpan(0, 0, seconds), true), (TimeServer.GetTime().ToLocalTime() + new TimeSpan(0, 0, seconds)).ToString(formatString), id, message));
                            dy += 20.0f;
                        });
                    }
                }));
            }
        }
    }
}
