/*
 * Filter that recomputes its content according to how its condition changed.
 */
namespace ZALRIVO.Common.Tables
{
  public interface ITableModelFilter
  {
    void Refilter(FilterConditionChangeType conditionChangeType);
  }
}
