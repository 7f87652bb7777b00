using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;

namespace HttpServer
{
    /// <summary>
    /// A command that a page calls by name: http://localhost:port/name?parameters
    /// </summary>
    public abstract class HttpCommand
    {
        public readonly string Name;

        protected HttpCommand(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Called by the dispatcher for every request of this command.
        /// </summary>
        public abstract void Execute(NameValueCollection parameters, HttpListenerContext context);

        /// <summary>
        /// Prints the parameter; isPrinting is false for a reprint.
        /// </summary>
        public virtual void Print(string parameter, bool isPrinting)
        {
        }
    }

    /// <summary>
    /// A command that prints its "text" parameter. Called with empty text it waits for the text
    /// that buffertext collects.
    /// </summary>
    internal abstract class TextCommand : HttpCommand
    {
        public bool WaitingForText = false;

        protected TextCommand(string name)
            : base(name)
        {
        }

        protected abstract void TextAvailable();

        /// <summary>
        /// Hands the complete buffered text to a waiting command.
        /// </summary>
        internal void SetText(string text)
        {
            Print(text, true);
            WaitingForText = false;
            TextAvailable();
        }
    }

    /// <summary>
    /// Collects long text sent in numbered chunks: text, req (from 1), totalreqs and clear=true.
    /// </summary>
    internal class BufferTextCommand : HttpCommand
    {
        private SortedDictionary<int, string> chunks = new SortedDictionary<int, string>();
        private int totalChunks = 0;

        public BufferTextCommand()
            : base("buffertext")
        {
        }

        public override void Execute(NameValueCollection parameters, HttpListenerContext context)
        {
            if (string.Equals(parameters["clear"], "true", StringComparison.OrdinalIgnoreCase))
            {
                chunks.Clear();
                totalChunks = 0;
            }

            if (parameters["req"] != null)
            {
                totalChunks = int.Parse(parameters["totalreqs"]);
                chunks[int.Parse(parameters["req"])] = parameters["text"] ?? string.Empty;
            }
        }

        /// <summary>
        /// Returns the joined text once every chunk is in and empties the buffer; null before.
        /// </summary>
        internal string TakeText()
        {
            if (totalChunks == 0 || chunks.Count < totalChunks)
                return null;

            string text = string.Concat(chunks.Values);
            chunks.Clear();
            totalChunks = 0;
            return text;
        }
    }
}
