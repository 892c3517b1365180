using System;

namespace Dazzle.DB
{
    /// <summary>
    /// Traces of one part of the client, written to System.Diagnostics.Trace under the part's name.
    /// The format is applied only when arguments are given.
    /// </summary>
    public class Tracer
    {
        public static readonly Tracer Rade = new Tracer("Rade");
        public static readonly Tracer Launch = new Tracer("Launch");
        public static readonly Tracer FTA = new Tracer("FTA");

        private readonly string category;

        private Tracer(string category)
        {
            this.category = category;
        }

        public void Trace(string format, params object[] args)
        {
            Trace(TraceKind.Info, format, args);
        }

        public void Trace(TraceKind kind, string format, params object[] args)
        {
            Write(kind.ToString(), Format(format, args));
        }

        public void Error(string format, params object[] args)
        {
            Write("Error", Format(format, args));
        }

        public void Error(Exception e, string format, params object[] args)
        {
            Write("Error", Format(format, args) + ": " + e);
        }

        /// <summary>
        /// A failure to reach the network, which is expected now and then.
        /// </summary>
        public void NetworkError(Exception e, string format, params object[] args)
        {
            Write("NetworkError", Format(format, args) + ": " + e.Message);
        }

        /// <summary>
        /// A failure that changes nothing for the user.
        /// </summary>
        public void UninterestingError(Exception e, string format, params object[] args)
        {
            Write("Ignored", Format(format, args) + ": " + e.Message);
        }

        public void AssertFailed(string format, params object[] args)
        {
            Write("AssertFailed", Format(format, args));
        }

        /// <summary>
        /// Traces the start of a block now and its end when the result is disposed.
        /// </summary>
        public IDisposable Block(string format, params object[] args)
        {
            return Block(TraceKind.Info, format, args);
        }

        public IDisposable Block(TraceKind kind, string format, params object[] args)
        {
            string name = Format(format, args);
            Write(kind.ToString(), "> " + name);
            return new BlockEnd(() => Write(kind.ToString(), "< " + name));
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        private void Write(string kind, string message)
        {
            System.Diagnostics.Trace.WriteLine(kind + ": " + message, category);
        }

        private sealed class BlockEnd : IDisposable
        {
            private Action end;

            public BlockEnd(Action end)
            {
                this.end = end;
            }

            public void Dispose()
            {
                if (end != null)
                {
                    end();
                    end = null;
                }
            }
        }
    }
}
