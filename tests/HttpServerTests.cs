/*
 * Exercises the program's local HTTP server through ProgramFixture. A pass sent as escaped JSON to
 * printpass prints each requested copy on the pass printer. buffertext rebuilds a pass from
 * numbered chunks, and the print waits until every chunk is in. An unknown path or malformed JSON
 * gives an error status without stopping the server. Print tests first empty the spool folders,
 * then read results back from the spooled files and the status list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace PrilaTro.Tests
{
    /// <summary>
    /// Joining the Program collection gives these tests the one tray and server ProgramFixture
    /// starts. It also keeps them from running in parallel with other classes that share the spool
    /// folders and status list.
    /// </summary>
    [Collection("Program")]
    public class HttpServerTests
    {
        [Fact]
        public void PrintPass_PrintsTheCopiesOnPT1000CodesAndListsTheJob()
        {
            ProgramFixture.ClearSpool();
            // PassText escapes the JSON once, and this second escape is consumed by the query
            // string. The text parameter then arrives in the once-escaped form a page sends.
            var response = ProgramFixture.Get("PrintPass?text=" + Uri.EscapeDataString(ProgramFixture.PassText("12345678", 2)));

            Assert.Equal(200, (int)response.StatusCode);
            Assert.Equal("image/gif", response.Content.Headers.ContentType.MediaType);
            // Two copies give one form init between two buzzer inits, then two pass documents. The
            // order follows the sorted, numbered spool file names.
            Assert.Equal(new[] { "<< PT1000 Buzzer Init >>", "<< PT1000 Pass Form Init >>", "<< PT1000 Buzzer Init >>",
                "Pass - Student ID 12345678", "Pass - Student ID 12345678" }, ProgramFixture.Documents(ProgramFixture.PassPrinter));
            string pass = ProgramFixture.Document(ProgramFixture.PassPrinter, "Pass - Student ID 12345678");
            // 12345678 prints as 123456** because the fixture's two-character MaskStudentID
            // replaces the last two characters. The 3 that follows is totEntries.
            Assert.StartsWith("~S,DUMP\r\n^KPassReport\r\n123456**\r\n3\r\nDoe\r\nJane\r\n08:15 AM\r\n12/13/2026\r\nPeriod 1\r\nWarning\r\n12/14/2026\r\n", pass);
            Assert.Contains("Northwind High", pass);
            Assert.Contains("Current Merit: -1    Total Merit: 5", pass);
            Assert.EndsWith("Printing Pass for Student 12345678 on printer: PassPrinter", ProgramFixture.StatusLines().Last());
        }

        [Fact]
        public void BufferText_PrintsAWaitingPassOnceAllChunksAreIn()
        {
            ProgramFixture.ClearSpool();
            string text = ProgramFixture.PassText("4242", 1);
            // Chunks of 100, 100 and the remaining characters must be joined in req order 1 to 3
            // to rebuild the JSON.
            string[] chunks = { text.Substring(0, 100), text.Substring(100, 100), text.Substring(200) };
            Func<int, Dictionary<string, string>> chunk = i => new Dictionary<string, string>
                { { "text", chunks[i - 1] }, { "req", i.ToString() }, { "totalreqs", "3" } };

            // Chunk 3 comes first and the print request carries an empty text, so the pass has to
            // wait for the chunks still missing.
            ProgramFixture.Post("buffertext", chunk(3));
            ProgramFixture.Get("printpass?text=");
            ProgramFixture.Post("buffertext", chunk(1));
            // Chunk 2 is still missing, so nothing has printed yet.
            Assert.Empty(ProgramFixture.Documents(ProgramFixture.PassPrinter));
            ProgramFixture.Post("buffertext", chunk(2));
            // The last chunk completes the set, and the waiting pass prints exactly once.
            Assert.Equal(1, ProgramFixture.Documents(ProgramFixture.PassPrinter).Count(d => d == "Pass - Student ID 4242"));

            // chunks before the print request, after a clear of a stale chunk
            ProgramFixture.Post("buffertext", new Dictionary<string, string> { { "text", "stale" }, { "req", "1" }, { "totalreqs", "2" } });
            // clear=true drops the stale chunk 1 of a two-chunk set before this chunk is stored,
            // so only the three new chunks are joined.
            ProgramFixture.Post("buffertext", new Dictionary<string, string> { { "clear", "true" }, { "text", chunks[2] }, { "req", "3" }, { "totalreqs", "3" } });
            ProgramFixture.Post("buffertext", chunk(2));
            ProgramFixture.Post("buffertext", chunk(1));
            // Every chunk is already in before this empty-text print arrives. The count of 2
            // includes the first pass, because the spool was not cleared in between.
            ProgramFixture.Post("printpass", new Dictionary<string, string> { { "text", "" } });
            Assert.Equal(2, ProgramFixture.Documents(ProgramFixture.PassPrinter).Count(d => d == "Pass - Student ID 4242"));
        }

        [Fact]
        public void Errors_UnknownPath404BadJson500AndTheNextRequestIsServed()
        {
            Assert.Equal(404, (int)ProgramFixture.Get("nosuchcommand").StatusCode);
            // An unknown .gif name is also a 404, while dummy images are served.
            Assert.Equal(404, (int)ProgramFixture.Get("nosuchimage.gif").StatusCode);

            // Escaping twice hands the parser a still-escaped, truncated JSON fragment. That gives
            // a 500 with a non-empty body.
            var response = ProgramFixture.Get("printpass?text=" + Uri.EscapeDataString(Uri.EscapeDataString("{\"school\":")));
            Assert.Equal(500, (int)response.StatusCode);
            Assert.NotEmpty(response.Content.ReadAsStringAsync().Result);

            // The next request is still answered, so the failed print did not stop the listener.
            response = ProgramFixture.Get("dummy.png");
            Assert.Equal(200, (int)response.StatusCode);
            Assert.Equal("image/png", response.Content.Headers.ContentType.MediaType);
        }
    }
}
