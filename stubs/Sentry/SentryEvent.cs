// Stand-in for the Sentry crash-report SDK's Sentry.SentryEvent (report base): keeps the message and breadcrumbs; nothing is sent.
using System;
using System.Collections;

namespace Sentry
{
    [Serializable]
    public class SentryEvent
    {
        public string message;
        public IList breadcrumbs;

        public SentryEvent(string message, IList breadcrumbs)
        {
            this.message = message;
            this.breadcrumbs = breadcrumbs;
        }
    }
}
