/*
 * Places one cell of a grid row. Its x follows the previous cell plus the grid's horizontal gap,
 * and its y and height come from its row. A percent width is shared out of the row width left
 * after the grid's fixed columns.
 */
namespace Magic.Gui.Unity.Controls {
#region

    using System.Xml;

    using Magic.Gui.Unity.Reader;

    using Core;

    using UnityEngine;

#endregion

    public class GridItem : Control {
    #region Fields

        public string HorizontalAlign;
        public GridItem PreviousItem;
        public string VerticalAlign;

    #endregion

    #region Constructors and Destructors

        private GridItem(State state, XmlNode node)
            : base(state, node) {
            // Alignments default to left and top when the attributes are absent.
            GuiReader.TryGetStringAttribute(node, "horizontalAlign", out HorizontalAlign, "left");
            GuiReader.TryGetStringAttribute(node, "verticalAlign", out VerticalAlign, "top");
        }

        public GridItem(GridItem other)
            : base(other) {
            // A copy starts unlinked; GridRow.AddChild sets the link when the copy is added to a
            // row.
            PreviousItem = null;
        }

    #endregion

    #region Public Methods and Operators

        public static Control Create(State state, XmlNode node) {
            return node == null || node.Name != "mx:GridItem" ? null : new GridItem(state, node);
        }

        public override string ToString() {
            return base.ToString() + " hAlign " + HorizontalAlign + " vAlign " + VerticalAlign;
        }

    #endregion

    #region Methods

        protected override void ComputeLayout(float width, float height) {
            var grid = GetParent() as GridRow;
            if (grid == null) {
                global::Core.Globals.ReportErrorCategory(LogCat.GUI, "GridItem needs a GridRow as parent ('" + GetId() + "')");
                return;
            }
            var grid2 = grid.GetParent() as Grid;
            if (grid2 == null) {
                global::Core.Globals.ReportErrorCategory(LogCat.GUI, "GridItem: failed to get according Grid ('" + GetId() + "')");
                return;
            }
            // A cell reads the previous cell's bounds, so cells need laying out in the order they
            // were added.
            bounds.x = PreviousItem != null ? PreviousItem.GetBounds().x + PreviousItem.GetBounds().width + grid2.GetHorizontalGap() : grid.GetBounds().x;
            bounds.y = grid.GetBounds().y;
            if (GetWidth().HasValue) {
                if (GetHeight().HasValue) {
                    bounds.height = !HeightInPercent ? GetHeight().Value : grid.GetBounds().height * GetHeight().Value / 100f;
                    if (WidthInPercent) {
                        // num is the row width left after the fixed columns and their gaps; num2
                        // is the row width minus the gaps between this row's cells. If the
                        // percents would overflow num, they are scaled to fit it. With row width
                        // 500, gap 10 and columns of 100 px, 50% and 50%, num is 380 and num2 is
                        // 480; since 480 > 380, each percent cell gets 50 * 380 / 100 = 190.
                        var num = grid.GetBounds().width - grid2.GetFixedColumnsWidth();
                        var num2 = grid.GetBounds().width - (grid.GetChildren().Count - 1) * grid2.GetHorizontalGap();
                        bounds.width = !(num2 * grid2.GetPercentColumnsWidth() / 100f > num) ? num2 * GetWidth().Value / 100f : GetWidth().Value * num / grid2.GetPercentColumnsWidth();
                    }
                    else {
                        bounds.width = GetWidth().Value;
                    }
                    return;
                }
            }
            // Reached when width or height is unset. The bounds then keep only the x and y set
            // above.
            global::Core.Globals.ReportErrorCategory(LogCat.GUI, "GridRow: width and height attributes have to be set for '" + GetId() + "'");
        }

    #endregion
    }
}
