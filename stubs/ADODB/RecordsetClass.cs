// Stand-in for ADO's Recordset, Fields and Field, which do not exist off Windows: a small
// working recordset over System.Data (a DataTable seen through a DataView). Only the members
// that the service calls are here.
using System;
using System.Collections;
using System.Data;

namespace ADODB
{
    public class RecordsetClass : Recordset
    {
        private readonly DataView _view;
        private DataRow _newRow;
        private int _position;

        public RecordsetClass() : this(new DataTable()) { }

        public RecordsetClass(DataTable table)
        {
            Table = table;
            _view = new DataView(table);
        }

        public DataTable Table { get; }

        internal DataRow CurrentRow => _newRow ?? (_position < _view.Count ? _view[_position].Row : null);

        public bool EOF => _newRow == null && _position >= _view.Count;

        public int RecordCount => _view.Count;

        public Fields Fields => new FieldsClass(this);

        Fields Recordset15.Fields => Fields;
        Fields Recordset20.Fields => Fields;
        Fields Recordset21.Fields => Fields;

        /// <summary>
        /// ADO fills the new record from FieldList and Values, and Update likewise applies its
        /// Fields and Values arguments. This stub ignores those arguments in both methods.
        /// </summary>
        public void AddNew(object FieldList = null, object Values = null)
        {
            Update();
            _newRow = Table.NewRow();
            Table.Rows.Add(_newRow);
        }

        public void Update(object Fields = null, object Values = null)
        {
            if (_newRow == null)
                return;
            int index = 0;
            while (index < _view.Count && _view[index].Row != _newRow)
                index++;
            _newRow = null;
            _position = index;
        }

        public void MoveFirst()
        {
            Update();
            _position = 0;
        }

        public void MoveNext()
        {
            Update();
            // At EOF this does nothing, whereas ADO raises an error when asked to move past the
            // end.
            if (_position < _view.Count)
                _position++;
        }

        /// <summary>"" clears the filter; otherwise criteria such as "VehicleId = 5".</summary>
        public object Filter
        {
            get => _view.RowFilter;
            set
            {
                Update();
                // Any value is taken as a filter string. ADO also accepts FilterGroupEnum
                // constants and arrays of bookmarks, which this stub does not handle.
                _view.RowFilter = Convert.ToString(value);
                _position = 0;
            }
        }

        public string Sort
        {
            get => _view.Sort;
            set
            {
                Update();
                _view.Sort = value;
                _position = 0;
            }
        }
    }

    public class FieldsClass : Fields
    {
        private readonly RecordsetClass _recordset;

        public FieldsClass(RecordsetClass recordset)
        {
            _recordset = recordset;
        }

        /// <summary>A position or a field name; names are case-insensitive, as in ADO.</summary>
        public Field this[object Index]
        {
            get
            {
                DataColumnCollection columns = _recordset.Table.Columns;
                DataColumn column = Index is string name ? columns[name] : columns[Convert.ToInt32(Index)];
                if (column == null)
                    throw new IndexOutOfRangeException("Item cannot be found in the collection: " + Index);
                return new FieldClass(_recordset, column);
            }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (DataColumn column in _recordset.Table.Columns)
                yield return new FieldClass(_recordset, column);
        }
    }

    public class FieldClass : Field
    {
        private readonly RecordsetClass _recordset;
        private readonly DataColumn _column;

        public FieldClass(RecordsetClass recordset, DataColumn column)
        {
            _recordset = recordset;
            _column = column;
        }

        public string Name => _column.ColumnName;

        public int DefinedSize
        {
            get => _column.MaxLength;
            set => _column.MaxLength = value;
        }

        public dynamic Value
        {
            get
            {
                DataRow row = _recordset.CurrentRow;
                if (row == null)
                    throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
                return row[_column];
            }
            set
            {
                DataRow row = _recordset.CurrentRow;
                if (row == null)
                    throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
                row[_column] = (object)value ?? DBNull.Value;
            }
        }

        dynamic Field20.Value
        {
            get => Value;
            set => Value = value;
        }
    }
}
