using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// Multiplies sparse matrices over the given addition and multiplication of T.
    /// </summary>
    public class SparseMatrixMultiply<T>
    {
        private readonly System.Func<T, T, T> _add;
        private readonly System.Func<T, T, T> _multiply;

        public SparseMatrixMultiply(System.Func<T, T, T> add, System.Func<T, T, T> multiply)
        {
            _add = add;
            _multiply = multiply;
        }

        public SparseMatrix<T> Multiply(SparseMatrix<T> a, SparseMatrix<T> b)
        {
            var result = new SparseMatrix<T>(a.RowCount, b.ColumnCount);
            foreach (var i in a.NonEmptyRows)
            {
                var row = new Dictionary<int, T>();
                foreach (var ak in a.GetRow(i))
                {
                    foreach (var bk in b.GetRow(ak.Key))
                    {
                        var p = _multiply(ak.Value, bk.Value);
                        row[bk.Key] = row.TryGetValue(bk.Key, out var s) ? _add(s, p) : p;
                    }
                }
                foreach (var c in row)
                    result.Set(i, c.Key, c.Value);
            }
            return result;
        }
    }
}
