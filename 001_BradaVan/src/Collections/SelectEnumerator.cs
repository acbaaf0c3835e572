using System.Collections;

namespace BradaVan.Collections;

/// <summary>
/// Wraps a non-generic enumerator and maps each item through selector as MoveNext advances.
/// </summary>
public class SelectEnumerator<T> : IEnumerator<T> {
    private T? current;
    private bool started;
    private readonly IEnumerator baseEnumerator;
    private readonly Func<object?, T> selector;
    private readonly bool ownsBase;

    public T Current {
        get {
            // Only a missing MoveNext makes Current throw; a selector may return null or default.
            if (!started) throw new InvalidOperationException("Cannot access the current value without calling \"MoveNext\" at least once");
            return current!;
        }
    }

    object IEnumerator.Current => Current!;

    public SelectEnumerator(IEnumerable enumerable, Func<object?, T> selector) : this(enumerable.GetEnumerator(), selector) { ownsBase = true; }
    public SelectEnumerator(IEnumerator baseEnumerator, Func<object?, T> selector) {
        this.baseEnumerator = baseEnumerator;
        this.selector = selector;
    }

    public bool MoveNext() {
        if (baseEnumerator.MoveNext()) {
            // The selector runs once per step, and Current returns the cached result.
            current = selector(baseEnumerator.Current);
            started = true;
            return true;
        }

        return false;
    }

    public void Reset() {
        baseEnumerator.Reset();
        // After the reset, Current throws until MoveNext is called again.
        current = default;
        started = false;
    }

    /// <summary>
    /// A wrapped enumerator that was handed in is not disposed here, so its owner stays responsible
    /// for it; one made here from an enumerable is disposed.
    /// </summary>
    public void Dispose() {
        if (ownsBase)
            (baseEnumerator as IDisposable)?.Dispose();
        GC.SuppressFinalize(this);
    }
}

/// <summary>
/// The typed variant of the class above has the same rules.
/// </summary>
public class SelectEnumerator<I, T> : IEnumerator<T> {
    private T? current;
    private bool started;
    private readonly IEnumerator<I> baseEnumerator;
    private readonly Func<I, T> selector;
    private readonly bool ownsBase;

    public T Current {
        get {
            if (!started) throw new InvalidOperationException("Cannot access the current value without calling \"MoveNext\" at least once");
            return current!;
        }
    }

    object IEnumerator.Current => Current!;

    public SelectEnumerator(IEnumerable<I> enumerable, Func<I, T> selector) : this(enumerable.GetEnumerator(), selector) { ownsBase = true; }
    public SelectEnumerator(IEnumerator<I> baseEnumerator, Func<I, T> selector) {
        this.baseEnumerator = baseEnumerator;
        this.selector = selector;
    }

    public bool MoveNext() {
        if (baseEnumerator.MoveNext()) {
            current = selector(baseEnumerator.Current);
            started = true;
            return true;
        }

        return false;
    }

    public void Reset() {
        baseEnumerator.Reset();
        current = default;
        started = false;
    }

    public void Dispose() {
        if (ownsBase)
            baseEnumerator.Dispose();
        GC.SuppressFinalize(this);
    }
}
