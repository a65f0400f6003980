/*
 * Supplies plain and localized messages for a given error object.
 */
namespace ZALRIVO.Common.Errors
{
  public interface IErrorMessageProvider
  {
    string GetMessage(IError error);
    string GetLocalizedMessage(IError error);
  }
}
