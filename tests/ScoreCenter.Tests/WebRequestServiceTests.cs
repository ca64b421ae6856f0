/*
 * Tests WebRequestService and WebRequestQueue against servers on the loopback address. Serve
 * starts an HttpListener that passes each request to a test's answer. Fetch queues URLs together
 * on a freshly started service and blocks until every callback has fired, failing after ten
 * seconds. The tests read a chunked body, hold the queue back with HeldScheduler until five
 * requests are waiting so the server can answer only when all five are open at once, and check
 * bodies sent in two pieces, using a raw TcpListener to drop a connection mid-body.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using NORROVIO.ScoreCenter.Services;
using Xunit;

namespace ScoreCenter.Tests
{
    public class WebRequestServiceTests
    {
        // A chunked response (no Content-Length, as on the phone) is read to its end and handed
        // to the callback with its content type.
        [Fact]
        public void ChunkedResponseReachesTheCallback()
        {
            var url = Serve(ctx =>
            {
                ctx.Response.SendChunked = true;
                ctx.Response.ContentType = "application/json";
                var body = Encoding.UTF8.GetBytes("{\"ok\":" + ctx.Request.QueryString["ticks"].Length + "}");
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            });

            var response = Fetch(url + "feed").Single();
            Assert.False(response.HasError, response.ErrorMessage);
            Assert.Equal("application/json", response.ContentType);
            Assert.StartsWith("{\"ok\":", new StreamReader(response.ResponseStream).ReadToEnd());
        }

        // Requests queued together all start at once, up to the connection limit: the Server
        // answers none until it has all five. The queue's loop takes them only once all are queued.
        [Fact]
        public void RequestsQueuedTogetherFillTheFreeSlots()
        {
            var arrived = new List<HttpListenerContext>();
            var url = Serve(ctx =>
            {
                lock (arrived)
                {
                    arrived.Add(ctx);
                    // The first four arrivals leave their contexts open and return, so only the
                    // fifth closes them all; a queue that ran fewer than five at once would leave
                    // every callback pending until the wait below times out.
                    if (arrived.Count < 5) return;
                }
                foreach (var c in arrived) c.Response.Close(Encoding.UTF8.GetBytes("ok"), false);
            });

            var scheduler = new HeldScheduler();
            var queue = new WebRequestQueue(scheduler);
            // One completion source per request, completed from its callback, so the test thread
            // can wait on all five.
            var done = Enumerable.Range(0, 5).Select(i => new TaskCompletionSource<QueueResponse>()).ToList();
            for (int i = 0; i < 5; i++)
            {
                // A fresh local per iteration, because the lambda would otherwise capture the
                // shared loop variable i and read 5 when it finally runs.
                var d = done[i];
                queue.Enqueue(new QueueRequest(new Uri(url + "feed" + i), QueuePriority.Normal, r => d.TrySetResult(r), "GET", null, null, false));
            }
            // Until this is set, the queue's TryDequeue blocks inside HeldScheduler, so all five
            // requests are in the scheduler before any is taken.
            scheduler.Release.Set();
            // WaitAll returns false if any callback is still pending after 10000 ms.
            Assert.True(Task.WaitAll(done.Select(d => d.Task).ToArray(), 10000));
            Assert.All(done, d => Assert.False(d.Task.Result.HasError, d.Task.Result.ErrorMessage));
            queue.Dispose();
        }

        // A body that arrives in pieces is read whole, with or without a Content-Length; a body
        // cut off by a dropped connection ends the request with an error.
        [Fact]
        public void BodyInPiecesIsReadWholeAndACutOffBodyIsAnError()
        {
            var body = Encoding.UTF8.GetBytes(new string('x', 3000) + "end");
            var url = Serve(ctx =>
            {
                // The path /length announces all 3003 bytes up front; every other path uses
                // chunked encoding, so both framings get the same split body.
                if (ctx.Request.Url.AbsolutePath == "/length") ctx.Response.ContentLength64 = body.Length;
                else ctx.Response.SendChunked = true;
                ctx.Response.OutputStream.Write(body, 0, 1000);
                // The flush and the 300 ms pause send the first 1000 bytes as a separate piece
                // before the remaining 2003.
                ctx.Response.OutputStream.Flush();
                Thread.Sleep(300);
                ctx.Response.OutputStream.Write(body, 1000, body.Length - 1000);
                ctx.Response.Close();
            });
            foreach (var whole in Fetch(url + "length", url + "chunked"))
            {
                Assert.False(whole.HasError, whole.ErrorMessage);
                // The ending "xend" shows the second write was joined to the first piece rather
                // than dropped.
                Assert.EndsWith("xend", new StreamReader(whole.ResponseStream).ReadToEnd());
            }

            // Each head promises more than arrives: Content-Length 3003 against 1000 bytes, or one
            // chunk of 0x3e8 = 1000 bytes with no closing CRLF and no final zero-length chunk.
            foreach (var head in new[] { "Content-Length: 3003\r\n\r\n", "Transfer-Encoding: chunked\r\n\r\n3e8\r\n" })
            {
                // Port 0 lets the system pick a free port, which is read back from LocalEndpoint
                // when the URL is built.
                var tcp = new TcpListener(IPAddress.Loopback, 0);
                tcp.Start();
                tcp.BeginAcceptTcpClient(r =>
                {
                    using (var client = tcp.EndAcceptTcpClient(r))
                    {
                        var stream = client.GetStream();
                        var request = new StreamReader(stream);
                        // Reads the request's header lines up to the blank line that ends them,
                        // before writing the partial answer.
                        while (request.ReadLine() != "") { }
                        var part = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" + head + new string('x', 1000));
                        stream.Write(part, 0, part.Length);
                        // Keeps the connection open 300 ms after the partial body; disposing the
                        // client then drops it mid-body.
                        Thread.Sleep(300);
                    }
                }, null);
                Assert.True(Fetch("http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/cut").Single().HasError, head);
                tcp.Stop();
            }
        }

        /// <summary>A listener on a free port that hands each request to the answer.</summary>
        private static string Serve(Action<HttpListenerContext> answer)
        {
            var listener = new HttpListener();
            var url = "http://127.0.0.1:" + new Random().Next(20000, 40000) + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            AsyncCallback next = null;
            next = r =>
            {
                var ctx = listener.EndGetContext(r);
                // Waits for the next request before running the answer, so an answer that holds
                // its context open, as in the queue test, doesn't stop later requests from being
                // accepted.
                listener.BeginGetContext(next, null);
                answer(ctx);
            };
            listener.BeginGetContext(next, null);
            return url;
        }

        /// <summary>Queues the requests together on a started service and waits for their responses.</summary>
        private static List<QueueResponse> Fetch(params string[] urls)
        {
            var service = new WebRequestService();
            service.StartService(null);
            var done = urls.Select(u => new TaskCompletionSource<QueueResponse>()).ToList();
            for (int i = 0; i < urls.Length; i++)
            {
                var d = done[i];
                service.QueueNormalPriorityRequest(new Uri(urls[i]), true, r => d.TrySetResult(r));
            }
            Assert.True(Task.WaitAll(done.Select(d => d.Task).ToArray(), 10000));
            return done.Select(d => d.Task.Result).ToList();
        }

        /// <summary>The app's scheduler, whose dequeues wait until Release is set.</summary>
        private class HeldScheduler : IQueueScheduler
        {
            /// <summary>
            /// Everything is passed to DefaultQueueScheduler; only TryDequeue differs.
            /// </summary>
            private readonly DefaultQueueScheduler _scheduler = new DefaultQueueScheduler();
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();
            public bool IsEmpty { get { return _scheduler.IsEmpty; } }
            public void Enqueue(QueueRequest request) { _scheduler.Enqueue(request); }
            /// <summary>
            /// Release stays set once set, so only dequeues attempted before the test calls Set are
            /// held.
            /// </summary>
            public bool TryDequeue(out QueueRequest request) { Release.Wait(); return _scheduler.TryDequeue(out request); }
            public void Cancel(QueueRequest request) { _scheduler.Cancel(request); }
            public bool TryChangePriority(ref QueueRequest request, QueuePriority newPriority) { return _scheduler.TryChangePriority(ref request, newPriority); }
        }
    }
}
