// Stand-in for the signing service's client library: the message of an exception and
// of each inner exception, in order.
using System;

namespace CODESIGN
{
    public static class EventLogProxy
    {
        public static string GetMessage(Exception exception)
        {
            string message = exception.Message;
            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
            {
                message += " " + inner.Message;
            }
            return message;
        }
    }
}
