using System.Net;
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
            var listener = new HttpListener();
            var port = new Random().Next(20000, 40000);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            listener.BeginGetContext(r =>
            {
                var ctx = listener.EndGetContext(r);
                ctx.Response.SendChunked = true;
                ctx.Response.ContentType = "application/json";
                var body = Encoding.UTF8.GetBytes("{\"ok\":" + ctx.Request.QueryString["ticks"].Length + "}");
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }, null);

            var service = new WebRequestService();
            service.StartService(null);
            var done = new TaskCompletionSource<QueueResponse>();
            service.QueueNormalPriorityRequest(new Uri("http://127.0.0.1:" + port + "/feed"), true, r => done.TrySetResult(r));

            Assert.True(done.Task.Wait(10000));
            var response = done.Task.Result;
            Assert.False(response.HasError, response.ErrorMessage);
            Assert.Equal("application/json", response.ContentType);
            Assert.StartsWith("{\"ok\":", new StreamReader(response.ResponseStream).ReadToEnd());
            listener.Stop();
        }
    }
}
