/*
 * A single shared instance forwards analytics events to BeylaDataCollection. Every TrackEvent
 * overload fills in defaults and funnels into the six-argument overload: the current local time,
 * the Custom type, an empty label and value, and, for the name-only form, an empty parameter list.
 * That overload returns the result from BeylaDataCollection. Initialize subscribes to internet
 * availability changes and reports each change as an event before it starts BeylaDataCollection.
 * Terminate only forwards the shutdown to BeylaDataCollection.
 */
namespace Norvomex.Foundation.Core
{
    using Norvomex.Foundation.Beyla;
    using Norvomex.Foundation.Helper;
    using System;
    using System.Collections.Generic;

    public class CoreDataCollection
    {
        public static CoreDataCollection Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// The static constructor runs before Instance is first read, so Instance is never null.
        /// </summary>
        static CoreDataCollection()
        {
            IsEnable = false;
            Logger = NLog.LogManager.GetCurrentClassLogger();
            instance = new CoreDataCollection();
        }

        public bool Initialize()
        {
            NetworkConnectivityStatusIndicator.InternetAvailabilityChanged += NetworkConnectivityStatusIndicator_InternetAvailabilityChanged;
            return BeylaDataCollection.Instance.Initialize();
        }

        private void NetworkConnectivityStatusIndicator_InternetAvailabilityChanged(bool obj)
        {
            // The bool becomes the label "True" or "False". The null goes in as the parameter
            // list, so the value stays empty.
            this.TrackEvent("external_state", obj.ToString(), null);
        }

        public bool Terminate()
        {
            return BeylaDataCollection.Instance.Terminate();
        }

        public bool LaunchApp()
        {
            return this.TrackEvent("app_start");
        }

        public bool TrackEvent(DateTime createDate, EventType type, string name, string lable, string value, IEnumerable<EventParam> eventParams)
        {
            return BeylaDataCollection.Instance.TrackEvent(createDate, type, name, lable, value, eventParams);
        }

        public bool TrackEvent(EventType type, string name, string lable, string value, IEnumerable<EventParam> eventParams)
        {
            // Events are stamped with local time, not UTC.
            var createdate = DateTime.Now;
            return this.TrackEvent(createdate, type, name, lable, value, eventParams);
        }

        public bool TrackEvent(string name, string lable, string value, IEnumerable<EventParam> eventParams)
        {
            var createdate = DateTime.Now;
            var type = EventType.Custom;
            return this.TrackEvent(createdate, type, name, lable, value, eventParams);
        }

        public bool TrackEvent(string name, string lable, IEnumerable<EventParam> eventParams)
        {
            var createdate = DateTime.Now;
            var type = EventType.Custom;
            var value = string.Empty;
            return this.TrackEvent(createdate, type, name, lable, value, eventParams);
        }

        public bool TrackEvent(string name, IEnumerable<EventParam> eventParams)
        {
            var createdate = DateTime.Now;
            var type = EventType.Custom;
            var lable = string.Empty;
            var value = string.Empty;
            return this.TrackEvent(createdate, type, name, lable, value, eventParams);
        }

        public bool TrackEvent(string name)
        {
            var createdate = DateTime.Now;
            var type = EventType.Custom;
            var lable = string.Empty;
            var value = string.Empty;
            // Only this overload builds an empty list. The other overloads pass the caller's list
            // through unchanged, even when it is null.
            var eventParams = new List<EventParam>();
            return this.TrackEvent(createdate, type, name, lable, value, eventParams);
        }

        public bool TrackUserAction(string pageName, string action)
        {
            // The name is trimmed page and action joined by an underscore, so " Home " and "click
            // " give "Home_click".
            return this.TrackEvent(string.Format("{0}_{1}", pageName.Trim(), action.Trim()));
        }

        private static readonly CoreDataCollection instance;

        private static bool IsEnable;

        private static readonly NLog.Logger Logger;
    }

    /// <summary>
    /// One extra name and value pair sent along with an event.
    /// </summary>
    public struct EventParam
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
