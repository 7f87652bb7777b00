/*
 * Maps each request path, with its slashes trimmed, to a registered command, or else to the image
 * locators in turn. It answers 200 with the dummy GIF after a command, the locator's bytes for an
 * image, 500 with the exception message when a command fails, and 404 otherwise. Listen reads the
 * command and locator collections on its own thread with no lock, so registering them before Start
 * keeps them unchanged while requests are served. After every command it checks whether buffertext
 * now holds a complete text and hands that text to a waiting text command.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace HttpServer
{
    /// <summary>
    /// Local HTTP server: GET /command?name=value or POST /command with a form body runs the
    /// command and answers the dummy image; other paths go to the resource locators.
    /// </summary>
    internal class HttpCommandDispatcher
    {
        /// <summary>
        /// GIF bytes are encoded once in the constructor and sent as the body of every successful
        /// command.
        /// </summary>
        private byte[] dummyGif;
        private List<ImageLocator> locators = new List<ImageLocator>();
        /// <summary>
        /// Lookup ignores case, so /Print and /print reach the same command.
        /// </summary>
        private Dictionary<string, HttpCommand> commands = new Dictionary<string, HttpCommand>(StringComparer.OrdinalIgnoreCase);
        private HttpListener listener = new HttpListener();

        public HttpCommandDispatcher(Image dummyImage)
        {
            dummyGif = ImageLocator.ToBytes(dummyImage, ImageFormat.Gif);
        }

        public void AddResourceLocator(ImageLocator locator)
        {
            locators.Add(locator);
        }

        public void AddCommand(HttpCommand command)
        {
            // The indexer replaces any earlier command of the same name instead of throwing.
            commands[command.Name] = command;
        }

        /// <summary>
        /// Starts listening on the url (for example http://localhost:60024/); requests are handled
        /// one at a time on a background thread.
        /// </summary>
        public void Start(string url)
        {
            listener.Prefixes.Add(url);
            listener.Start();
            Thread thread = new Thread(Listen);
            // A background thread does not keep the process alive once the UI thread ends.
            thread.IsBackground = true;
            thread.Start();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                // GetContext blocks until a request arrives, and this loop is the only reader, so
                // a slow command delays every request behind it.
                HttpListenerContext context = listener.GetContext();
                try
                {
                    HandleRequest(context);
                }
                catch (HttpListenerException)
                {
                    // the page went away before its answer
                }
            }
        }

        private void HandleRequest(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Trim('/');
            HttpCommand command;
            if (commands.TryGetValue(path, out command))
            {
                try
                {
                    NameValueCollection parameters = ReadParameters(context.Request);
                    command.Execute(parameters, context);
                    TextCommand textCommand = command as TextCommand;
                    // A text command's text parameter, null when absent, goes to Print only after
                    // Execute has run.
                    if (textCommand != null)
                        textCommand.Print(parameters["text"], true);
                    // This runs after every command, including buffertext itself, so the request
                    // carrying the last chunk also delivers the text.
                    DeliverBufferedText();
                }
                catch (Exception ex)
                {
                    // Any exception from parsing, the command or printing ends here, so the dummy
                    // GIF is sent only when all of them succeed.
                    Respond(context.Response, 500, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(ex.Message));
                    return;
                }
                Respond(context.Response, 200, "image/gif", dummyGif);
                return;
            }

            // Locators are asked in the order they were added, and the first non-null answer wins.
            foreach (ImageLocator locator in locators)
            {
                string contentType;
                byte[] image = locator.Locate(path, out contentType);
                if (image != null)
                {
                    Respond(context.Response, 200, contentType, image);
                    return;
                }
            }
            Respond(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found: " + path));
        }

        /// <summary>
        /// The query string and, for a POST, the form-encoded body, each value decoded once.
        /// </summary>
        private static NameValueCollection ReadParameters(HttpListenerRequest request)
        {
            // ParseQueryString accepts the leading '?' and URL-decodes each value.
            NameValueCollection parameters = HttpUtility.ParseQueryString(request.Url.Query);
            if (request.HasEntityBody)
            {
                using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding))
                {
                    // Body pairs are added after the query pairs, so a name present in both keeps
                    // both values: text=a in the query and text=b in the body make
                    // parameters["text"] return "a,b".
                    parameters.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }
            }
            return parameters;
        }

        /// <summary>
        /// Once buffertext holds a complete text, it goes to a text command that waits for it.
        /// </summary>
        private void DeliverBufferedText()
        {
            // TakeText returns null until its chunks are complete and empties the buffer when it
            // returns text. One complete text therefore reaches at most one waiting command, and
            // the inner loop stops at the first null.
            foreach (BufferTextCommand buffer in commands.Values.OfType<BufferTextCommand>())
            {
                // ToList takes a snapshot of the waiting commands before SetText clears
                // WaitingForText on any of them.
                foreach (TextCommand waiting in commands.Values.OfType<TextCommand>().Where(command => command.WaitingForText).ToList())
                {
                    string text = buffer.TakeText();
                    if (text == null)
                        break;
                    waiting.SetText(text);
                }
            }
        }

        private static void Respond(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            // The length is set before writing so the response has a fixed length, and closing the
            // stream completes it.
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
        }
    }
}
