/*
 * Holds analytics data shared with the event code: SessionStash keeps one pending session, with
 * its deactivation time, top-dialog location and payload, for the session-end event. StatGroup is
 * a named dictionary serialized with Yuzu, and Objective pairs a progress number with its target.
 */
namespace Match.Statistics
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using RainbowDash;

    public class SessionStash
    {
        public static SessionStash Instance = null;
        /// <summary>
        /// An empty array by default, so the session-end event carries no groups unless a payload
        /// is set.
        /// </summary>
        public StatGroup[] Payload { get; set; } = new StatGroup[0];

        public SessionStash()
        {
            LastDeactivationTimestamp = TimeServer.GetTime();
            // The location is the top dialog's type name in snake case, captured when the stash is
            // created.
            Location = Dialog.Top.GetType().Name.ToSnakeCase();
        }

        public DateTime LastDeactivationTimestamp { get; set; }
        public string Location { get; set; }
    }

    public class StatGroup
    {
        [Yuzu.YuzuMember]
        public readonly string Name;

        [Yuzu.YuzuMember]
        public readonly Dictionary<string, object> Json = new Dictionary<string, object>();

        public StatGroup() { }

        protected StatGroup(string name)
        {
            Name = name;
        }
    }

    public class Objective
    {
        public string Id;
        public int Num;
        public int Target;
    }
}
