using System;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers
{

    /// <summary>
    /// Contains the interface of a cell renderer supporting find and replace.
    /// </summary>
    public interface IFindAndReplaceCompatibleCellRenderer : ICellRenderer
    {

      /// <summary>
      /// Callers are expected to check CanFind before Find and CanReplace before Replace.
      /// </summary>
      Boolean CanFind { get;  }
      Boolean CanReplace { get; }
        /// <summary>
        /// Determines if the passed string can be found in the value represented by the cellrenderer
        /// </summary>
        /// <param name="searchString">The string in question.</param>
        /// <returns>true if the string has been found, false otherwise.</returns>
        Boolean Find(String searchString);

        /// <summary>
        /// Determines if the passed string can be replace by the replace string in the value represented by the cellrenderer
        /// </summary>
        /// <param name="searchString">The string in question.</param>
        /// <param name="replaceString">The string value for replacing.</param>
        /// <returns>true if the string has been replaced, false otherwise.</returns>
        Boolean Replace(String searchString, String replaceString);
    }
}
