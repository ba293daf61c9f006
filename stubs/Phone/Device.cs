// Stand-in for the phone itself as the SDK sees it: the UI thread's queue, the screen's message boxes
// and the user's answers, the app's isolated storage folder, and the network work in flight.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace StandIn
{
    public static class Device
    {
        private static readonly Queue<Action> queue = new Queue<Action>();
        private static int busy;
        private static DateTime lastActivity = DateTime.UtcNow;

        public static TextWriter Out = Console.Out;
        public static TextReader In = Console.In;
        public static string DataFolder = ".";

        static Device()
        {
            // Requests sent through System.Net (HttpWebRequest) count as work in flight until answered.
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref busy);
                        if (e.Key == "System.Net.Http.Response") { Interlocked.Decrement(ref busy); Touch(); }
                    }));
            }));
        }

        public static void Write(string line) { lock (queue) Out.WriteLine(line); }

        internal static void Post(Action action)
        {
            lock (queue) { queue.Enqueue(action); lastActivity = DateTime.UtcNow; }
        }

        private static void Touch() { lock (queue) lastActivity = DateTime.UtcNow; }

        // Background work such as a browser's fetch; its failure is shown, as the phone's browser shows it.
        internal static void Work(Func<Task> work)
        {
            Interlocked.Increment(ref busy);
            Task.Run(async () =>
            {
                try { await work(); }
                catch (Exception e) { Write("[browser] " + e.Message); }
                finally { Interlocked.Decrement(ref busy); Touch(); }
            });
        }

        // The user's answer to an OK/Cancel message box: the next input line that says ok or cancel.
        internal static bool Answer()
        {
            string line;
            while ((line = In.ReadLine()) != null)
            {
                Write("> " + line);
                if (line.Trim() == "ok" || line.Trim() == "cancel")
                    break;
                Write("answer ok or cancel");
            }
            return line != null && line.Trim() == "ok";
        }

        // Runs an action as the UI thread does: an exception that the app leaves unhandled ends it.
        public static void Run(Action action)
        {
            try { action(); }
            catch (Exception e) when (!(e is AppEndedException))
            {
                Exception inner = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                throw new AppEndedException(inner);
            }
        }

        // Runs queued UI work until none has come, no request has been in flight and no callback has
        // waited for a thread, for a quiet time.
        public static void Pump(int quietMilliseconds = 300, int maxMilliseconds = 20000)
        {
            var start = DateTime.UtcNow;
            Touch();
            while ((DateTime.UtcNow - start).TotalMilliseconds < maxMilliseconds)
            {
                Action next = null;
                lock (queue)
                    if (queue.Count > 0)
                        next = queue.Dequeue();
                if (next != null) { Run(next); continue; }
                bool quiet;
                if (ThreadPool.PendingWorkItemCount > 0)
                    Touch();
                lock (queue) quiet = Volatile.Read(ref busy) == 0 && (DateTime.UtcNow - lastActivity).TotalMilliseconds >= quietMilliseconds;
                if (quiet)
                    return;
                Thread.Sleep(10);
            }
        }

        // A new start of the app: nothing queued from an earlier run.
        public static void Reset() { lock (queue) queue.Clear(); }

        private sealed class Observer<T> : IObserver<T>
        {
            private readonly Action<T> next;
            public Observer(Action<T> next) { this.next = next; }
            public void OnNext(T value) { next(value); }
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }

    public class AppEndedException : Exception
    {
        public AppEndedException(Exception cause) : base("the app ended: " + cause.GetType().Name + ": " + cause.Message, cause) { }
    }
}

namespace System.IO.IsolatedStorage
{
    // The app's settings, kept in a file in the device's data folder so that they survive a restart.
    public sealed class IsolatedStorageSettings
    {
        private static IsolatedStorageSettings current;
        private readonly string file;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        private IsolatedStorageSettings(string file)
        {
            this.file = file;
            if (!File.Exists(file))
                return;
            foreach (var p in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)))
                values[p.Key] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()
                    : p.Value.ValueKind == JsonValueKind.Number ? (object)p.Value.GetInt32() : p.Value.GetBoolean();
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                string file = Path.Combine(StandIn.Device.DataFolder, "ApplicationSettings.json");
                if (current == null || current.file != file)
                    current = new IsolatedStorageSettings(file);
                return current;
            }
        }

        public object this[string key] { set { values[key] = value; } }

        public bool TryGetValue<T>(string key, out T value)
        {
            bool found = values.TryGetValue(key, out object v) && v is T;
            value = found ? (T)v : default(T);
            return found;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            File.WriteAllText(file, JsonSerializer.Serialize(values));
        }
    }
}
