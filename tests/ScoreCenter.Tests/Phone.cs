using System.IO.IsolatedStorage;
using System.Net;
using System.Reflection;
using System.Runtime.Loader;
using Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScoreCenter.Tests
{
    /// <summary>
    /// The app on the Device, against its own Server. Each app runs in its own load context, so
    /// its static state is new, as in a new process; requests made by its threads and timers go
    /// to its own Server through the proxy.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        private static readonly AsyncLocal<AppProxy> CurrentProxy = new AsyncLocal<AppProxy>();
        private readonly AppProxy _proxy;
        private readonly dynamic _host;
        private readonly bool _ownServer;

        static Phone()
        {
            WebRequest.DefaultWebProxy = new FlowingProxy();
            // The apps of a run share this process's thread pool, where each had its own on the
            // phone: threads enough that one app's callbacks never wait for another's.
            ThreadPool.GetMinThreads(out int workers, out int io);
            ThreadPool.SetMinThreads(Math.Max(workers, 32), io);
        }

        public FeedServer Server { get; }

        /// <param name="server">The Server of an earlier launch, to launch again against it.</param>
        /// <param name="keepStorage">Keep isolated storage from the earlier launch.</param>
        public Phone(FeedServer server = null, bool keepStorage = false)
        {
            if (!keepStorage)
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    foreach (var d in store.GetDirectoryNames()) DeleteDirectory(store, d);
                    foreach (var f in store.GetFileNames()) store.DeleteFile(f);
                }
            }
            _ownServer = server == null;
            Server = server ?? NewServer();
            CurrentProxy.Value = _proxy = new AppProxy { Server = new Uri("http://127.0.0.1:" + Server.Port) };
            var context = new AppContext();
            _host = Activator.CreateInstance(context.LoadFromAssemblyName(new AssemblyName("Device")).GetType("Device.Host"));
            _host.Quiet = TimeSpan.FromMilliseconds(1200);
            _host.Start();
        }

        /// <param name="data">The Server's data folder; the shipped data when none is given.</param>
        public static FeedServer NewServer(string data = null)
        {
            var server = new FeedServer(data ?? Path.Combine(System.AppContext.BaseDirectory, "data"));
            server.Start(0);
            return server;
        }

        /// <param name="file">A data file of the shipped data, in a copy that the edit changes.</param>
        public static FeedServer NewServer(string file, Func<string, string> edit)
        {
            var data = Directory.CreateTempSubdirectory().FullName;
            foreach (var f in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "data")))
                File.Copy(f, Path.Combine(data, Path.GetFileName(f)));
            var path = Path.Combine(data, file);
            var text = File.ReadAllText(path);
            var edited = edit(text);
            Assert.NotEqual(text, edited);
            File.WriteAllText(path, edited);
            return NewServer(data);
        }

        public string Do(string command) { return _host.Do(command); }
        /// <summary>Runs the commands in turn and returns the last screen.</summary>
        public string Do(params string[] commands)
        {
            string screen = null;
            foreach (var c in commands) screen = Do(c);
            return screen;
        }
        /// <summary>The requests the Server got whose address contains the text.</summary>
        public List<string> Sent(string part) { return Server.Requests.Where(r => r.Contains(part)).ToList(); }
        public List<string> Tracked { get { return _host.Tracked; } }
        public string Screen { get { return _host.Screen(); } }
        public List<string> Log { get { return _host.Log; } }
        public Queue<bool> Answers { get { return _host.Answers; } }
        public bool Ended { get { return _host.Ended; } }
        public dynamic Host { get { return _host; } }

        /// <summary>Leaves the app as the user does when done (Closing, settings saved).</summary>
        public void Dispose()
        {
            // A moment for work off the UI thread (files being written) before the user quits.
            _host.Wait(0.3);
            _host.Quit();
            // The app has ended, as its process would: its timers reach no server any more.
            _proxy.Server = new Uri("http://127.0.0.1:9");
            if (_ownServer) Server.Dispose();
        }

        private static void DeleteDirectory(IsolatedStorageFile store, string dir)
        {
            foreach (var d in store.GetDirectoryNames(dir + "/*")) DeleteDirectory(store, dir + "/" + d);
            foreach (var f in store.GetFileNames(dir + "/*")) store.DeleteFile(dir + "/" + f);
            store.DeleteDirectory(dir);
        }

        private class AppContext : AssemblyLoadContext
        {
            private static readonly string[] Own = { "Device", "ScoreCenter", "Microsoft.Phone" };
            protected override Assembly Load(AssemblyName name)
            {
                return Own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(System.AppContext.BaseDirectory, name.Name + ".dll")) : null;
            }
        }

        /// <summary>Each app's requests go through the proxy set up where it started.</summary>
        private class FlowingProxy : IWebProxy
        {
            public ICredentials Credentials { get; set; }
            public Uri GetProxy(Uri destination) { return CurrentProxy.Value.Server; }
            public bool IsBypassed(Uri host) { return CurrentProxy.Value == null; }
        }

        private class AppProxy { public Uri Server; }
    }
}
