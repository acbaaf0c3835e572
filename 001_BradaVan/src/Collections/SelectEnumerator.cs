using System.Collections;

namespace BradaVan.Collections;

/// <summary>
/// Wraps a non-generic enumerator and maps each item through selector as MoveNext advances.
/// </summary>
public class SelectEnumerator<T> : IEnumerator<T> {
    private T? current;
    private readonly IEnumerator baseEnumerator;
    private readonly Func<object?, T> selector;

    public T Current {
        get {
            T? local = current;
            // A null check stands in for "not started", so a selector that returns null or default
            // makes Current throw even after MoveNext.
            if (local == null) throw new InvalidOperationException("Cannot access the current value without calling \"MoveNext\" at least once");
            return local;
        }
    }

    object IEnumerator.Current => Current!;

    public SelectEnumerator(IEnumerable enumerable, Func<object?, T> selector) : this(enumerable.GetEnumerator(), selector) { }
    public SelectEnumerator(IEnumerator baseEnumerator, Func<object?, T> selector) {
        this.baseEnumerator = baseEnumerator;
        this.selector = selector;
    }

    public bool MoveNext() {
        if (baseEnumerator.MoveNext()) {
            // The selector runs once per step, and Current returns the cached result.
            current = selector(baseEnumerator.Current);
            return true;
        }

        return false;
    }

    public void Reset() {
        baseEnumerator.Reset();
        // After the reset, Current throws until MoveNext is called again.
        current = default;
    }

    /// <summary>
    /// The wrapped enumerator is not disposed here, so its owner stays responsible for it.
    /// </summary>
    public void Dispose() {
        GC.SuppressFinalize(this);
    }
}

/// <summary>
/// The typed variant of the class above has the same rule: a null or default projected value makes
/// Current throw.
/// </summary>
public class SelectEnumerator<I, T> : IEnumerator<T> {
    private T? current;
    private readonly IEnumerator<I> baseEnumerator;
    private readonly Func<I, T> selector;

    public T Current {
        get {
            T? local = current;
            if (local == null) throw new InvalidOperationException("Cannot access the current value without calling \"MoveNext\" at least once");
            return local;
        }
    }

    object IEnumerator.Current => Current!;

    public SelectEnumerator(IEnumerable<I> enumerable, Func<I, T> selector) : this(enumerable.GetEnumerator(), selector) { }
    public SelectEnumerator(IEnumerator<I> baseEnumerator, Func<I, T> selector) {
        this.baseEnumerator = baseEnumerator;
        this.selector = selector;
    }

    public bool MoveNext() {
        if (baseEnumerator.MoveNext()) {
            current = selector(baseEnumerator.Current);
            return true;
        }

        return false;
    }

    public void Reset() {
        baseEnumerator.Reset();
        current = default;
    }

    public void Dispose() {
        GC.SuppressFinalize(this);
    }
}
