namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    /// <summary>
    /// This class describes the x coordinate as well as the width (both in pixel) of the first
    /// column of a tree-list-view node's representation.
    /// </summary>
    public class NodePartitioningInfo
    {
        /// <summary>
        /// The x coordinate of the expanders region.
        /// This region contains all expanders region necessary to  represent a certain depth within the tree or
        /// if there is no graphical element to represent a certain depth, it's just some (not repainted) "area".
        /// </summary>
        public uint ExpanderPosition;
        /// <summary>
        /// <para>
        /// The width of the expanders region.
        /// This region contains all expanders region necessary to  represent a certain depth within the tree or
        /// if there is no graphical element to represent a certain depth, it's just some (not repainted) "area".
        /// </para>
        /// </summary>
        public uint ExpanderWidth;
        /// <summary>
        /// The x coordinate of the depth padding.
        /// The depth padding is an optional visual representation for each depth of a tree. It may reference
        /// some images for drawing or uses just a fixed amount of horizontal pixel as padding.
        /// </summary>
        public uint DepthPaddingPosition;
        /// <summary>
        /// The width of the depth padding.
        /// The depth padding is an optional visual representation for each depth of a tree. It may reference
        /// some images for drawing or uses just a fixed amount of horizontal pixel as padding.
        /// </summary>
        public uint DepthPaddingWidth;
        /// <summary>
        /// <para>
        /// If the partitioning doesn't allow a "forking" of the width, this additional width parameter must
        /// be added onto an (optional) specified column in a referenced column-set.
        /// </para>
        /// </summary>
        public uint AdditionalFirstColumnWidth;
        /// <summary>
        /// The x coordinate of the node's content.
        /// The content of a node is whatever is contained within a cell-group of a column-set.
        /// </summary>
        public uint ContentPosition;
        /// <summary>
        /// The width of the node's content.
        /// The content of a node is whatever is contained within a cell-group of a column-set.
        /// </summary>
        public uint ContentWidth;
    }
}
