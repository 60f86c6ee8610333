/*
 * Turns application calls into telemetry events and hands them to the shared EventPool queue.
 * TrackEvent and TrackNetWorkStatus build a Protocol.Event with a millisecond UTC timestamp and a
 * serial number. The serial number joins the install time to a rolling counter kept in the current
 * configuration. Terminate flushes the pool: it posts first, then writes whatever is left to disk,
 * so it belongs at shutdown.
 */
using System;
using Norvomex.Foundation.Core;
using System.Collections.Generic;
using System.Linq;

namespace Norvomex.Foundation.Beyla
{
    public class BeylaDataCollection
    {
        /// <summary>
        /// Serialises the read-increment-write of the configuration counter in EventSerialNumber,
        /// so concurrent callers going through Instance get distinct numbers.
        /// </summary>
        private object syncRoot = new object();

        private static readonly BeylaDataCollection instance;

        public static BeylaDataCollection Instance
        {
            get
            {
                return instance;
            }
        }

        static BeylaDataCollection()
        {
            instance = new BeylaDataCollection();
        }

        public bool Initialize()
        {
            return true;
        }

        public bool Terminate()
        {
            // Posting comes first. SaveToDisk then stops the send worker and writes to a .bla file
            // any events still queued, plus messages whose post failed.
            EventPool.Instance.SendAll();
            EventPool.Instance.SaveToDisk();
            return true;
        }

        public bool TrackEvent(DateTime createDate, EventType type, string name, string lable, string value, IEnumerable<EventParam> eventParams)
        {
            if (eventParams == null)
            {
                // A null list becomes empty, so ToList below does not throw and the event carries
                // no parameters.
                eventParams = new List<EventParam>();
            }

            var vent = new Protocol.Event();
            vent.Create_date = createDate.ToUnixTimeIntervalMS();
            vent.Type = (int)type;
            vent.Name = name;
            vent.Label = lable;
            vent.Value = value;
            vent.EventVars = eventParams.ToList();

            // Fourteen digits of the UTC install time followed by the counter padded to seven
            // digits; a counter of 42 ends the serial in 0000042.
            vent.SerialNumber = string.Format("{0:yyyyMMddHHmmss}{1:0000000}", ConfigurationManager.CurrentConfiguration.InstalledTime.ToUniversalTime(), EventSerialNumber());

            EventPool.Instance.Add(vent);
            return true;
        }

        public bool TrackNetWorkStatus(DateTime createDate, EventType type, string lable, string value, IEnumerable<EventParam> eventParams)
        {
            if (eventParams == null)
            {
                eventParams = new List<EventParam>();
            }

            var vent = new Protocol.Event();
            vent.Create_date = createDate.ToUnixTimeIntervalMS();
            vent.Type = (int)type;
            // Same as TrackEvent except that the name is fixed, so the caller supplies only label
            // and value.
            vent.Name = "external_state";
            vent.Label = lable;
            vent.Value = value;
            vent.EventVars = eventParams.ToList();

            vent.SerialNumber = string.Format("{0:yyyyMMddHHmmss}{1:0000000}", ConfigurationManager.CurrentConfiguration.InstalledTime.ToUniversalTime(), EventSerialNumber());

            EventPool.Instance.Add(vent);
            return true;
        }


        public int EventSerialNumber()
        {
            int sn;
            lock (syncRoot)
            {
                sn = ConfigurationManager.CurrentConfiguration.EventSN + 1;
                // Keeps the counter within seven digits so the serial keeps its width: after
                // 9999999 the next number is 1.
                if (sn > 9999999)
                {
                    sn = 1;
                }
                ConfigurationManager.CurrentConfiguration.EventSN = sn;
            }
            return sn;
        }

    }
}
