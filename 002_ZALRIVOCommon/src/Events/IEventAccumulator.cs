/*
 * Starts and ends event accumulation and discards any events collected so far.
 */
namespace ZALRIVO.Common.Events
{
  public interface IEventAccumulator
  {
    bool BeginAccumulation();

    bool EndAccumulation();

    void ClearEvents();
  }
}
