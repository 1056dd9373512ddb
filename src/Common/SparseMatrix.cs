using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Common
{
    /// <summary>
    /// A matrix that stores only its non-zero cells, row by row. Zero is the default of T; setting
    /// a cell to zero removes it.
    /// </summary>
    public class SparseMatrix<T>
    {
        private readonly Dictionary<int, Dictionary<int, T>> _rows = new Dictionary<int, Dictionary<int, T>>();

        public SparseMatrix(int rowcount, int columncount)
        {
            RowCount = rowcount;
            ColumnCount = columncount;
        }

        public int RowCount { get; }

        public int ColumnCount { get; }

        public T Get(int row, int column)
        {
            return _rows.TryGetValue(row, out var r) && r.TryGetValue(column, out var v) ? v : default(T);
        }

        public void Set(int row, int column, T value)
        {
            if (EqualityComparer<T>.Default.Equals(value, default(T)))
            {
                if (_rows.TryGetValue(row, out var r) && r.Remove(column) && r.Count == 0)
                    _rows.Remove(row);
                return;
            }
            if (!_rows.TryGetValue(row, out var cells))
                _rows[row] = cells = new Dictionary<int, T>();
            cells[column] = value;
        }

        /// <summary>
        /// The non-zero cells of a row by column.
        /// </summary>
        public IEnumerable<KeyValuePair<int, T>> GetRow(int row)
        {
            return _rows.TryGetValue(row, out var r) ? r : Enumerable.Empty<KeyValuePair<int, T>>();
        }

        public IEnumerable<int> NonEmptyRows => _rows.Keys.OrderBy(i => i);

        public IEnumerable<int> EmptyRows => Enumerable.Range(0, RowCount).Where(i => !_rows.ContainsKey(i));

        public int NumberOfNonEmptyRows => _rows.Count;

        public string ToDebugString()
        {
            var sb = new StringBuilder();
            for (var i = 0; i < RowCount; i++)
            {
                for (var j = 0; j < ColumnCount; j++)
                    sb.Append(j == 0 ? "" : " ").Append(Get(i, j));
                sb.Append('\n');
            }
            return sb.ToString();
        }
    }
}
