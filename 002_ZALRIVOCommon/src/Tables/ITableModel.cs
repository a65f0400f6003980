using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables
{
  /// <summary>
  /// A table model represents model data, i.e. data that has a thin facade to an underlying data model and
  /// is used in functional interfaces.
  /// </summary>
  public interface ITableModel : IExtendedDisposable
  {
    /// <summary>
    /// While suspended, node events are held back until ResumeEvents.
    /// </summary>
    event EventHandler EventsSuspended;
    event EventHandler EventsResumed;

    /// <summary>
    /// Call ResumeEvents once for every SuspendEvents.
    /// </summary>
    void SuspendEvents();
    void ResumeEvents();

    TableModelUpdateInfo UpdateInfo { get; }
    TableModelColumnDescriptor Columns { get; }
    /// <summary>
    /// Number of columns; valid column indexes are 0 to ColumnCount - 1.
    /// </summary>
    uint ColumnCount { get; }

    Type GetColumnType(uint columnIndex);

    IEnumerable<Type> EnumerateColumnTypes();
    IEnumerable<object> EnumerateValues(uint columnIndex);
    /// <summary>
    /// Typed variant of EnumerateValues for one column.
    /// </summary>
    IEnumerable<T> EnumerateValues<T>(uint columnIndex);

    /// <summary>
    /// Number of nodes in the model.
    /// </summary>
    uint Count { get; }
  }
}
