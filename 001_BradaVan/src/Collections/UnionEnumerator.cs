/*
 * Chains two enumerators into one sequence: all items of the first, then all items of the second.
 * Once the first is exhausted, a flag records the switch, so the first is not asked again and
 * Current reads from the second.
 */
using System.Collections;

namespace BradaVan.Collections;

public class UnionEnumerator<T> : IEnumerator<T> {
    private readonly IEnumerator<T> firstEnumerator, secondEnumerator;
    private bool useSecond;

    public T Current => useSecond ? secondEnumerator.Current : firstEnumerator.Current;
    object? IEnumerator.Current => Current;

    public UnionEnumerator(IEnumerator<T> firstEnumerator, IEnumerator<T> secondEnumerator) {
        this.firstEnumerator = firstEnumerator;
        this.secondEnumerator = secondEnumerator;
    }

    public bool MoveNext() {
        if (!useSecond) {
            if (firstEnumerator.MoveNext())
                return true;
            useSecond = true;
        }

        return secondEnumerator.MoveNext();
    }

    public void Reset() {
        firstEnumerator.Reset();
        secondEnumerator.Reset();
        useSecond = false;
    }

    public void Dispose() {
        // Disposing the union disposes both given enumerators, so whoever builds it hands over
        // ownership of them.
        firstEnumerator.Dispose();
        secondEnumerator.Dispose();
        GC.SuppressFinalize(this);
    }
}
