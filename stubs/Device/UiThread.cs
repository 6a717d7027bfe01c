// Part of the device stand-in (see Phone.cs): the phone's UI thread.
using System.Collections.Concurrent;

namespace munificence.Device;

/// <summary>
/// The UI thread of the stand-in phone: a queue of work that the console's main thread pumps. It
/// is the SynchronizationContext that the app's awaits come back to, and MAUI's dispatcher over the
/// same queue. It counts the async void handlers that are still running.
/// </summary>
public sealed class UiThread : SynchronizationContext, IDispatcherProvider, IDispatcher
{
    private readonly BlockingCollection<(SendOrPostCallback Callback, object? State)> _queue = new();
    private readonly Thread _thread = Thread.CurrentThread;
    private int _runningHandlers;

    public UiThread()
    {
        SetSynchronizationContext(this);
        DispatcherProvider.SetCurrent(this);
    }

    public override void Post(SendOrPostCallback d, object? state) => _queue.Add((d, state));

    /// <summary>Runs the work on the UI thread and waits until it has run.</summary>
    public override void Send(SendOrPostCallback d, object? state)
    {
        if (Thread.CurrentThread == _thread)
        {
            d(state);
            return;
        }
        using var done = new ManualResetEventSlim();
        Post(_ =>
        {
            try { d(state); }
            finally { done.Set(); }
        }, null);
        done.Wait();
    }

    public override SynchronizationContext CreateCopy() => this;

    public override void OperationStarted() => Interlocked.Increment(ref _runningHandlers);

    public override void OperationCompleted() => Interlocked.Decrement(ref _runningHandlers);

    /// <summary>
    /// Runs queued work until the queue is empty and no handler is still running, but for those
    /// that wait for an answer to a dialog. Gives up after <paramref name="timeout"/> without any
    /// work arriving, and then returns false.
    /// </summary>
    public bool RunUntilIdle(Func<int> handlersWaitingForDialogs, TimeSpan timeout)
    {
        while (true)
        {
            while (_queue.TryTake(out var work))
                work.Callback(work.State);

            if (Volatile.Read(ref _runningHandlers) <= handlersWaitingForDialogs())
                return true;

            if (!_queue.TryTake(out var next, timeout))
                return false;
            next.Callback(next.State);
        }
    }

    IDispatcher? IDispatcherProvider.GetForCurrentThread() => Thread.CurrentThread == _thread ? this : null;

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public bool Dispatch(Action action)
    {
        Post(_ => action(), null);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action), TaskScheduler.Default);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    private sealed class UiTimer(UiThread uiThread) : IDispatcherTimer
    {
        private Timer? _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new Timer(_ => uiThread.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTick()
        {
            if (!IsRepeating)
                Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
