namespace Norvomex.Foundation.Helper
{
    /// <summary>
    /// A pair of values, used where a reference type is needed (e.g. with "as").
    /// </summary>
    public class Tuple<T1, T2>
    {
        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public T1 Item1 { get; private set; }

        public T2 Item2 { get; private set; }
    }
}
