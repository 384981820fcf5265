using System;

namespace TrafficTrouble
{
    /// <summary>
    /// A C#3-compatible class that implements the same behaviour as the .NET 4.0 Tuple class.
    /// Used to group together two objects.
    /// </summary>
    /// <typeparam name="T1">The type of the first member of the tuple.</typeparam>
    /// <typeparam name="T2">The type of the second member of the tuple.</typeparam>
    [System.Diagnostics.DebuggerNonUserCode()]
    public struct Tuple<T1, T2>
    {
        /// <summary>
        /// As a struct, default(Tuple&lt;T1, T2&gt;) holds the default value of both items.
        /// </summary>
        private T1 _item1;
        private T2 _item2;

        /// <summary>
        /// Gets the first item in the tuple.
        /// </summary>
        public T1 Item1
        {
            get { return _item1; }
        }

        /// <summary>
        /// Gets the second item in the tuple.
        /// </summary>
        public T2 Item2
        {
            get { return _item2; }
        }

        /// <summary>
        /// Creates a new instance of the Tuple struct.
        /// </summary>
        /// <param name="item1">The first item in the tuple.</param>
        /// <param name="item2">The second item in the tuple.</param>
        public Tuple(T1 item1, T2 item2)
        {
            _item1 = item1;
            _item2 = item2;
        }

        #region Overrides
        public static bool operator == (Tuple<T1, T2> tuple1, Tuple<T1, T2> tuple2)
        {
            // The static Equals handles null items, so two tuples with nulls in the same places
            // are equal; other items are compared through their own Equals.
            return Equals(tuple1.Item1, tuple2.Item1) && Equals(tuple1.Item2, tuple2.Item2);
        }

        public static bool operator != (Tuple<T1, T2> tuple1, Tuple<T1, T2> tuple2)
        {
            return !(tuple1 == tuple2);
        }
        public override bool Equals(object obj)
        {
            // A null or differently typed object is never equal.
            if (!(obj is Tuple<T1, T2>))
                return false;
            else
                return this == (Tuple<T1, T2>)obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // A null item prints as empty text, e.g. "[, 3]".
            return "[" + Item1 + ", " + Item2 + "]";
        }
        #endregion
    }
}
