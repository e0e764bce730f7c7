/*
 * Queues log entries from any thread and writes them on one background thread, and only in DEBUG
 * builds, since every entry point is conditional. Start opens a dated file next to the executable
 * and launches the worker. WriteLine wraps its arguments in a LogItem stamped with thread name and
 * time. The worker dequeues items into Process, which echoes them to the console and appends them
 * to the file, and Stop waits until the queue is drained.
 */
namespace TORLAFEN.API
{
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal class Log {
    static TextWriter m_writer = null;
    static DateTime m_date;
    static object SyncRoot = new object();
    static Thread m_Thread;
    static string m_ExePath;
    static SyncQueue m_que = new SyncQueue();
    /// <summary>
    /// Volatile so the worker thread sees the flag that Stop sets without taking a lock.
    /// </summary>
    static volatile bool m_stopped = false;

    /// <summary>
    /// Calls are dropped unless DEBUG is defined; this must run before Stop, which joins the thread
    /// created here, and the thread is background so it never holds the process open.
    /// </summary>
    [Conditional("DEBUG")]
    internal static void Start(string ExePath) {
        m_ExePath = ExePath;
        createFile(DateTime.Today);
        m_Thread = new Thread(ThreadProc);
        m_Thread.IsBackground = true;
        m_Thread.Name = "Logger";
        m_Thread.Start();
    }

    private static void createFile(DateTime date) {
        if (m_writer != null) m_writer.Close();

        m_date = date;
        string pp = Path.GetDirectoryName(m_ExePath) + "\\" + Path.GetFileNameWithoutExtension(m_ExePath) + m_date.ToString("yyyyMMdd");

        // Tries base plus ".log" first, then ".log1" up to ".log99", appending in ASCII, and keeps
        // the first file that opens.
        for (int i = 0; i < 100; i++) {
            try {
                string filename = pp + ".log";
                if (i > 0) filename += i;
                m_writer = new StreamWriter(filename, true, System.Text.Encoding.ASCII);
            } catch (Exception) {
                continue;
            }
            break;
        }
    }

    [Conditional("DEBUG")]
    internal static void Stop() {
        m_stopped = true;
        m_Thread.Join();
    }

    [Conditional("DEBUG")]
    public static void WriteLine(string format, params object[] args) {
        TORLAFEN.Data.Log.WriteLine(TORLAFEN.Data.Severity.Info, format, args);
    }

    [Conditional("DEBUG")]
    internal static void WriteLine(Facility facility, Severity severity, string format, params object[] args) {
        m_que.Enqueue(new LogItem(facility, severity, format, args));
    }

    #region LogItem

    internal class LogItem {
        public Facility Facility;
        public Severity Severity;
        public string Format;
        public string ThreadName;
        public object[] Args;
        public DateTime Timestamp;

        private static DateTime reftime;
        private static Stopwatch sw;

        static LogItem() {
            sw = new Stopwatch();
            reftime = DateTime.Now;
            sw.Start();
        }

        public LogItem(Facility facility, Severity severity, string format, object[] args) {
            this.Facility = facility;
            this.Severity = severity;
            this.Format = format;
            this.Args = args;
            this.ThreadName = Thread.CurrentThread.Name;
            if (string.IsNullOrEmpty(ThreadName))
                ThreadName = "System #" + Thread.CurrentThread.GetHashCode();
            // The timestamp is a reference wall-clock time plus stopwatch elapsed time, giving
            // fine-grained steps; after an hour the reference is re-read so it stays near the
            // system clock.
            if (sw.Elapsed > TimeSpan.FromHours(1)) {
                reftime = DateTime.Now;
                sw.Reset();
                sw.Start();
            }
            this.Timestamp = reftime + sw.Elapsed;
        }
    }

    #endregion

    private static void ThreadProc() {
        while (!m_stopped || m_que.Count > 0) {
            LogItem item = (LogItem)m_que.Dequeue(10);
            if (item != null)
                Process(item.Facility, item.Severity, item.Format, item.ThreadName, item.Timestamp, item.Args);
        }
    }

    private static void Process(Facility facility, Severity severity, string format, string tname, DateTime timestamp, object[] args) {
        // The console skips Dbg entries and shows hours and minutes only, while the file line adds
        // milliseconds, the thread name, and escapes CR and LF so each entry stays on one line.
        if (severity != Severity.Dbg)
            Console.WriteLine("{0}\t{1}\t{2}\t{3}", timestamp.ToString("HH:mm"), facility, severity, string.Format(format, args));
        // Each entry goes to the file named for its own timestamp date, reopening when that date
        // differs.
        if (m_date.Date != timestamp.Date) createFile(timestamp.Date);
        m_writer.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}", timestamp.ToString("HH:mm:ss.fff"), facility, severity, tname, string.Format(format, args).Replace("\r", "\\r").Replace("\n", "\\n"));
        m_writer.Flush();
    }

}
}
