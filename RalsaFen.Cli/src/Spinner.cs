using System;
using System.Threading;

namespace RalsaFen.Cli
{
    /// <summary>
    /// Turns a bar in the console every delay ms while a command waits; silent when the output is
    /// redirected.
    /// </summary>
    public class Spinner : IDisposable
    {
        private const string frames = @"|/-\";
        private readonly int delay;
        private Timer timer;
        private int frame;

        public Spinner(int delay)
        {
            this.delay = delay;
        }

        public void Start()
        {
            if (Console.IsOutputRedirected || timer != null) return;
            timer = new Timer(_ => Console.Write(frames[frame++ % frames.Length] + "\b"), null, 0, delay);
        }

        public void Stop()
        {
            if (timer == null) return;
            timer.Dispose();
            timer = null;
            Console.Write(" \b");
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
