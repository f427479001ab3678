/*
 * Sends push notifications to public ids, with scheduledTimeEpochSeconds defaulting to 0, and
 * cancels scheduled ones by notification id.
 */
using System;
using System.Collections.Generic;

namespace Brivatec.Sdk
{
    public interface ICommunicationService
    {
        void SendPush(string message, string androidTitle, int iosBadgeNumber, List<Guid> publicIds, long scheduledTimeEpochSeconds = 0);

        void CancelPush(List<string> scheduledNotificationIds);
    }
}
