/*
 * Gathers one client analytics event as a map of string properties. Init resets the instance,
 * binds it to a queue and stamps the event type, time, time since startup and formatted session
 * token. Callers then chain AddProperty or AddMessage and call Send, which enqueues the instance
 * itself. Finish turns the properties into a payload under the fixed name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using QuareTor.Sdk.Containers;
using UnityEngine;
using System.Xml.Serialization;
using Brivatec.Sdk.Analytics;

namespace QuareTor.Sdk.Analytics
{
    public class ClientAnalyticsEvent
    {
        /// <summary>
        /// Every instance reports this same name; the kind of event is carried in the
        /// ClientEventType property.
        /// </summary>
        private const string _name = "ClientAnalytics";

        private ConcurrentQueue<ClientAnalyticsEvent> _queue;
        Dictionary<string, string> _properties = new Dictionary<string, string>();

        public ClientAnalyticsEvent() { }

        public string Name
        {
            get { return _name; }
        }

        public string Message { get; private set; }

        private void Clear()
        {
            _properties.Clear();
            _queue = null;
        }

        public void Init(string name, DateTime time, ConcurrentQueue<ClientAnalyticsEvent> queue, byte[] sessionToken)
        {
            // Clear runs first so a reused instance drops the properties and queue from its last
            // use.
            Clear();

            _queue = queue;
            
            AddProperty("ClientEventType", name);
            AddProperty("Time", time.ToString("o", CultureInfo.InvariantCulture));
            AddProperty("TimeSinceStartup", Time.realtimeSinceStartup);
            AddProperty("SessionToken", FormatSessionToken(sessionToken));
        }

        public byte[] Finish()
        {
            return AnalyticsExtensions.GetClientAnalyticsPayload(Name, _properties);
        }

        private string FormatSessionToken(byte[] sessionToken)
        {
            // A null token or one that is not 18 bytes long yields an empty string, which
            // AddProperty still stores.
            if (sessionToken == null || sessionToken.Length != 18)
            {
                return string.Empty;
            }

            // The first two bytes are read high byte first, e.g. 0x01, 0x02 gives 0x0102 and
            // prints as 0102. The later fields use BitConverter and follow machine byte order.
            var gameId = (short)((sessionToken[0] << 8) + sessionToken[1]);
            var customerBayTime = BitConverter.ToInt64(sessionToken, 2);
            var sessionId1 = BitConverter.ToInt32(sessionToken, 10);
            var sessionId2 = BitConverter.ToInt32(sessionToken, 14);
            
            // The uint cast stops sign extension: sessionId1 = 1 and sessionId2 = -1 give
            // 0x1FFFFFFFF, not 0xFFFFFFFF.
            var sessionId = ((long) sessionId1 << 32) + (uint) sessionId2;

            return string.Format("{0:x4}-{1:x16}-{2:x16}", gameId, customerBayTime, sessionId);            
        }

        public ClientAnalyticsEvent AddMessage(object value)
        {
            return AddProperty("Message", value);
        }

        public ClientAnalyticsEvent AddProperty(string propertyName, object value)
        {
            // A null value is skipped, so any earlier value under that name stays.
            if (value == null)
            {
                return this;
            }

            // Double quotes get a backslash in front, e.g. say "hi" becomes say \"hi\".
            string sanitizedValue = value.ToString().Replace("\"", "\\\"");

            if (propertyName == "Message")
            {
                Message = sanitizedValue;
            }

            if (_properties.ContainsKey(propertyName))
            {
                _properties[propertyName] = sanitizedValue;
            }
            else
            {
                _properties.Add(propertyName, sanitizedValue);
            }
            return this;
        }

        public void Send()
        {
            // If Init has not run, the queue is null and the event is dropped without an error.
            if (_queue != null)
            {
                _queue.Enqueue(this);
            }
        }
    }
}
