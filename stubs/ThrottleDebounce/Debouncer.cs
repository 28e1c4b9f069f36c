// Stand-in for the NuGet package ThrottleDebounce (not served here): Debouncer.Debounce and RateLimitedFunc<T>.Invoke only.
namespace ThrottleDebounce;

public static class Debouncer
{
    public static RateLimitedFunc<TResult> Debounce<TResult>(Func<TResult> func, TimeSpan wait, bool leading = false, bool trailing = true) =>
        new(func, wait, leading, trailing);
}

public sealed class RateLimitedFunc<TResult>
{
    private readonly Func<TResult> _func;
    private readonly TimeSpan _wait;
    private readonly bool _leading, _trailing;
    private readonly object _lock = new();
    private Timer? _timer;
    private bool _pending;
    private TResult? _lastResult;

    internal RateLimitedFunc(Func<TResult> func, TimeSpan wait, bool leading, bool trailing)
    {
        (_func, _wait, _leading, _trailing) = (func, wait, leading, trailing);
    }

    // Runs the function once the calls have stopped for the wait time (trailing) and/or on the first call (leading);
    // returns the result of the last run, as the package does.
    public TResult? Invoke()
    {
        var runNow = false;
        lock (_lock)
        {
            if (_timer == null)
            {
                runNow = _leading;
                _pending = _trailing && !_leading;
                _timer = new Timer(_ => Elapsed(), null, _wait, Timeout.InfiniteTimeSpan);
            }
            else
            {
                _pending = _trailing;
                _timer.Change(_wait, Timeout.InfiniteTimeSpan);
            }
        }
        if (runNow)
            Run();
        return _lastResult;
    }

    private void Elapsed()
    {
        bool run;
        lock (_lock)
        {
            run = _pending;
            _pending = false;
            _timer?.Dispose();
            _timer = null;
        }
        if (run)
            Run();
    }

    private void Run()
    {
        var result = _func();
        lock (_lock)
            _lastResult = result;
    }
}
