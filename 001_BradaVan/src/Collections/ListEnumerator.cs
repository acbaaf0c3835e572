/*
 * Walks an IList by index, starting before the first element and reading the list live on each
 * step, so changes made to the list during a walk show up instead of throwing.
 */
using System.Collections;

namespace BradaVan.Collections;

public class ListEnumerator<T> : IEnumerator<T> {
    private readonly IList<T> list;
    private int position = -1;

    public ListEnumerator(IList<T> list) {
        this.list = list;
    }

    public T Current => list[position];

    object IEnumerator.Current => Current!;

    public bool MoveNext() {
        position++;
        return position < list.Count;
    }

    public void Reset() {
        position = -1;
    }

    public void Dispose() {
        GC.SuppressFinalize(this);
    }
}
