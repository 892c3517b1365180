/*
 * Exception carrying a retry delay and key, whose Message is always built from those two public
 * fields.
 */
using System;

namespace Dazzle.Model
{
    public class RetryException : Exception
    {
        public TimeSpan retrySpan;
        public string retryKey;

        public override string Message
        {
            get
            {
                return string.Format("RetryException retrySpan={0}, retryKey={1}", retrySpan, retryKey);
            }
        }
    }
}
