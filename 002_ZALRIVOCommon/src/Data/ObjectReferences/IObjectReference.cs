namespace ZALRIVO.Common.Data.ObjectReferences
{
  /// <summary>
  /// A reference to an object that the object reference handlers resolve.
  /// </summary>
  public interface IObjectReference
  {
  }
}
