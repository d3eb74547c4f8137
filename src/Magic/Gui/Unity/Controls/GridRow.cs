/*
 * Places one row of a grid and checks the cells added to it. AddChild links each cell to the one
 * before it and copies the width of the cell in the same column of the row above when the two
 * differ. It also forces every cell to 100% height. ComputeLayout stacks the row under the
 * previous one and shares percent heights out of the grid height that the fixed rows leave.
 */
namespace Magic.Gui.Unity.Controls {
#region

    using System.Xml;

    using Magic.Gui.Unity.Reader;

    using Core;

    using UnityEngine;

#endregion

    public class GridRow : Control {
    #region Fields

        public GridRow PreviousRow;

    #endregion

    #region Constructors and Destructors

        private GridRow(State state, XmlNode node)
            : base(state, node) {}

        public GridRow(GridRow other)
            : base(other) {
            // A copy stays unlinked until Grid.AddChild sets PreviousRow.
            PreviousRow = null;
        }

    #endregion

    #region Public Methods and Operators

        public static Control Create(State state, XmlNode node) {
            return node == null || node.Name != "mx:GridRow" ? null : new GridRow(state, node);
        }

        public override void AddChild(Control control) {
            var gridItem = control as GridItem;
            if (gridItem != null) {
                gridItem.PreviousItem = children.Count <= 0 ? null : children[children.Count - 1] as GridItem;
                base.AddChild(control);
                // Checked only when the row above has at least as many cells. The above cell is
                // taken at index children.Count - 1, the new cell's column.
                if (PreviousRow != null && PreviousRow.GetChildren().Count >= children.Count) {
                    var above = PreviousRow.GetChildren()[children.Count - 1];
                    if (above != null) {
                        if (gridItem.WidthInPercent != above.WidthInPercent || gridItem.GetWidth() != above.GetWidth()) {
                            global::Core.Globals.TraceMessage(
                                string.Format(
                                    "GridItems in the same column need to have the same width ('{0}' and '{1}')",
                                    above.GetId(),
                                    gridItem.GetId()));
                            // A mismatch is traced, not rejected. The cell takes both the percent
                            // flag and the width of the cell above, so every row shares the first
                            // row's widths that Grid totals.
                            gridItem.WidthInPercent = above.WidthInPercent;
                            gridItem.SetWidth(above.GetWidth());
                        }
                    }
                }
                // A cell must be 100% of the row's height. A fixed height or any other percent is
                // traced and replaced with 100%.
                if (!gridItem.HeightInPercent || gridItem.GetHeight() != 100f) {
                    global::Core.Globals.TraceCategoryMessage(LogCat.GUI, string.Format("GridItem-height has to be 100% ('{0}')", gridItem.GetId()));
                    gridItem.HeightInPercent = true;
                    gridItem.SetHeight(100f);
                }
                return;
            }
            // Controls other than GridItem are reported and not added.
            global::Core.Globals.ReportErrorCategory(LogCat.GUI, string.Format("'{0}' needs to be a GridItem to be able to be added to a GridRow ('{1}')", control.GetId(), GetId()));
        }

        protected override void ComputeLayout(float width, float height) {
            var grid = GetParent() as Grid;
            if (grid == null) {
                global::Core.Globals.ReportErrorCategory(LogCat.GUI, "GridRow needs a Grid as parent ('" + GetId() + "')");
                return;
            }
            bounds.x = grid.GetBounds().x;
            // A row reads the previous row's bounds, so rows need laying out in insertion order.
            bounds.y = PreviousRow != null ? PreviousRow.GetBounds().y + PreviousRow.GetBounds().height + grid.GetVerticalGap() : grid.GetBounds().y;
            if (GetWidth().HasValue) {
                if (GetHeight().HasValue) {
                    bounds.width = !WidthInPercent ? GetWidth().Value : grid.GetBounds().width * GetWidth().Value / 100f;
                    if (HeightInPercent) {
                        // Example with grid height 400, vertical gap 5 and rows of 100 px, 50% and
                        // 50%: the fixed total is 110, num is 290 and num2 is 390. Since 390 * 100
                        // / 100 > 290, each 50% row gets 50 * 290 / 100 = 145, and 100 + 145 + 145
                        // + 2 * 5 fills the 400.
                        var num = grid.GetBounds().height - grid.GetFixedRowsHeight();
                        var num2 = grid.GetBounds().height - (grid.GetChildren().Count - 1) * grid.GetVerticalGap();
                        bounds.height = !(num2 * grid.GetPercentRowsHeight() / 100f > num) ? num2 * GetHeight().Value / 100f : GetHeight().Value * num / grid.GetPercentRowsHeight();
                    }
                    else {
                        bounds.height = GetHeight().Value;
                    }
                    return;
                }
            }
            global::Core.Globals.ReportErrorCategory(LogCat.GUI, "GridRow: width and height attributes have to be set for '" + GetId() + "'");
        }

    #endregion
    }
}
