/*
 * Receives parsed CSV content line by line, either as a comment or as field values.
 */
namespace ZALRIVO.Common.FileFormats.Csv
{
  public interface ICsvDataModelBuilder
  {
    void AddComment(IContext context, uint lineIndex, string comment);
    void AddData(IContext context, uint lineIndex, string[] fields);
  }
}
