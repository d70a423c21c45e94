/*
 * Immutable four-item tuple with value equality: the constructor sets the items once, and
 * read-only properties expose them. Equals, == and != compare items pairwise with object.Equals,
 * and GetHashCode mixes the item hashes so that equal tuples hash alike.
 */
namespace Eppy {
  public sealed class Tuple<T1, T2, T3, T4> {
    private readonly T1 item1;
    private readonly T2 item2;
    private readonly T3 item3;
    private readonly T4 item4;

    public Tuple(T1 item1, T2 item2, T3 item3, T4 item4) {
      this.item1 = item1;
      this.item2 = item2;
      this.item3 = item3;
      this.item4 = item4;
    }

    public T1 Item1 {
      get { return item1; }
    }

    public T2 Item2 {
      get { return item2; }
    }

    public T3 Item3 {
      get { return item3; }
    }

    public T4 Item4 {
      get { return item4; }
    }

    /// <summary>
    /// Starts at 17, and for each item multiplies by 23 and adds the item's hash, counting null as
    /// 0. Four null items give 17 * 23^4 = 4,757,297; larger values wrap, as the arithmetic is
    /// unchecked by default.
    /// </summary>
    public override int GetHashCode() {
      var hash = 17;
      hash = hash * 23 + (item1 == null ? 0 : item1.GetHashCode());
      hash = hash * 23 + (item2 == null ? 0 : item2.GetHashCode());
      hash = hash * 23 + (item3 == null ? 0 : item3.GetHashCode());
      hash = hash * 23 + (item4 == null ? 0 : item4.GetHashCode());

      return hash;
    }

    /// <summary>
    /// Rejects null and any other runtime type, then defers to ==.
    /// </summary>
    public override bool Equals(object o) {
      if (o == null || o.GetType() != typeof(Tuple<T1, T2, T3, T4>)) {
        return false;
      }

      var tuple = (Tuple<T1, T2, T3, T4>) o;
      return this == tuple;
    }

    /// <summary>
    /// Two null references are equal, and exactly one null is not. The item checks reject a null
    /// a-side item against a b-side value. object.Equals handles the remaining cases, including a
    /// non-null a-side item against a null.
    /// </summary>
    public static bool operator ==(Tuple<T1, T2, T3, T4> a, Tuple<T1, T2, T3, T4> b) {
      if (ReferenceEquals(a, null)) {
        return ReferenceEquals(b, null);
      }

      if (ReferenceEquals(b, null)) {
        return false;
      }

      if (a.item1 == null && b.item1 != null) {
        return false;
      }

      if (a.item2 == null && b.item2 != null) {
        return false;
      }

      if (a.item3 == null && b.item3 != null) {
        return false;
      }

      if (a.item4 == null && b.item4 != null) {
        return false;
      }

      return Equals(a.item1, b.item1) && Equals(a.item2, b.item2) && Equals(a.item3, b.item3) && Equals(a.item4, b.item4);
    }

    public static bool operator !=(Tuple<T1, T2, T3, T4> a, Tuple<T1, T2, T3, T4> b) {
      return !(a == b);
    }

    public void Unpack(System.Action<T1, T2, T3, T4> unpackerDelegate) {
      unpackerDelegate(Item1, Item2, Item3, Item4);
    }
  }
}
