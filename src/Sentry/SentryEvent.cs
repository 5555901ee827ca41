/*
 * Serializable classes whose field names mirror Sentry's event JSON: an exception event holds one
 * exception with a type, a value and a list of stack frames, and breadcrumbs are timestamped
 * messages. CombineBreadcrumbs reads a ring buffer of MaxBreadcrumbs slots back into a list,
 * oldest first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sentry
{
    [Serializable]
    public class StackTraceContainer {
        public List<StackTraceSpec> frames;

        public StackTraceContainer(List<StackTraceSpec> frames) {
            this.frames = frames;
        }
    }

    [Serializable]
    public class StackTraceSpec {
        public string filename;
        public string function;
        public string module = "";
        public int lineno;
        public bool in_app;

        public StackTraceSpec(string filename, string function, int lineNo, bool inApp) {
            this.filename = filename;
            this.function = function;
            this.lineno = lineNo;
            this.in_app = inApp;
        }
    }

    [Serializable]
    public class ExceptionSpec {
        public string type;
        public string value;
        public StackTraceContainer stacktrace;

        public ExceptionSpec(string type, string value, List<StackTraceSpec> stacktrace) {
            this.type = type;
            this.value = value;
            this.stacktrace = new StackTraceContainer(stacktrace);
        }
    }

    [Serializable]
    public class ExceptionContainer {
        public List<ExceptionSpec> values;

        public ExceptionContainer( List<ExceptionSpec> arg)
        {
            values = arg;
        }
    }

    public class SentryExceptionEvent : SentryEvent {
        public ExceptionContainer exception;

        public SentryExceptionEvent(string exceptionType, string exceptionValue, List<Breadcrumb> breadcrumbs, List<StackTraceSpec> stackTrace)
        : base(exceptionType, breadcrumbs) {

            // The type also goes to the base constructor, and the single exception is wrapped in a
            // one-element values list.
            exception = new ExceptionContainer(new List<ExceptionSpec>{ new ExceptionSpec(exceptionType, exceptionValue, stackTrace) });
        }
    }

    [Serializable]
    public class Breadcrumb {
        public const int MaxBreadcrumbs = 100;

        public string timestamp;
        public string message;

        public Breadcrumb(string timestamp, string message) {
            this.timestamp = timestamp;
            this.message = message;
        }

        /// <summary>
        /// Takes the number entries that end just before index; for index 5 and number 10, start is
        /// 95, giving slots 95–99 then 0–4. Expects 0 ≤ index &lt; MaxBreadcrumbs, 0 ≤ number ≤
        /// MaxBreadcrumbs and an array with at least MaxBreadcrumbs slots.
        /// </summary>
        public static List<Breadcrumb> CombineBreadcrumbs(Breadcrumb[] breadcrumbs, int index, int number) {
            var total = new List<Breadcrumb>(number);

            var start = (index + MaxBreadcrumbs - number) % MaxBreadcrumbs;
            for (var i = 0; i < number; i++) {
                total.Add(breadcrumbs[(i + start) % MaxBreadcrumbs]);
            }
            return total;
        }
    }

}
