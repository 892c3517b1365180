/*
 * Exception whose message is built with string.Format from a pattern and its arguments; ToString
 * prints only that message.
 */
using System;

namespace SSOnChecker
{
    public class CheckerException : Exception
    {
        public CheckerException(string msg, params object[] obj)
            : base(string.Format(msg, obj))
        {
        }

        public override string ToString()
        {
            return this.Message;
        }
    }
}
