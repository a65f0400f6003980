/*
 * Error contract returning its message in plain and localized form.
 */
namespace ZALRIVO.Common.Errors
{
  public interface IError
  {
    string GetMessage();
    string GetLocalizedMessage();
  }
}
