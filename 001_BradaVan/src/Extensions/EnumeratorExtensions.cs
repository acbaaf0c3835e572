using System.Collections;
using BradaVan.Collections;

namespace BradaVan.Extensions;

public static class EnumeratorExtensions {
    public static IEnumerator<T> Select<T>(this IEnumerator enumerator, Func<object?, T> selector) => new SelectEnumerator<T>(enumerator, selector);

    public static IEnumerator<T> Select<I, T>(this IEnumerator<I> enumerator, Func<I, T> selector) => new SelectEnumerator<I, T>(enumerator, selector);
}
