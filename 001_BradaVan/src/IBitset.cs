/*
 * Declares reading, setting and clearing single bits by index, plus an optional whole value of
 * type T.
 */
namespace BradaVan;

public interface IBitset {
    int Size { get; }
    bool IsBitSet(int bit);
    void SetBit(int bit);
    void ClearBit(int bit);
}

public interface IBitset<T> : IBitset {
    T Value { get; set; }
}
