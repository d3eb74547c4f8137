/*
 * Lays out a table of controls: a Grid holds GridRow children, each row holds GridItem children,
 * and each level places itself from its parent's bounds and the sibling added just before it.
 * Grid.AddChild and GridRow.AddChild link each new child to the previous one, so rows stack
 * downward and cells run rightward in insertion order. Grid.ComputeLayout totals the fixed and
 * percent heights of its rows and the widths of the first row's cells. GridRow and GridItem read
 * these totals to share out the space the fixed parts leave.
 */
namespace Magic.Gui.Unity.Controls {
#region

    using System.Xml;

    using Magic.Gui.Unity.Reader;

    using Core;

    using UnityEngine;

#endregion

    public class Grid : Control {
    #region Fields

        /// <summary>
        /// Read from the horizontalGap and verticalGap attributes with a default of 0. They also
        /// stay 0 when the grid is built without a node.
        /// </summary>
        private float horizontalGap;
        private float verticalGap;

        /// <summary>
        /// Running totals rebuilt by ComputeLayout. The fixed totals hold fixed sizes plus gaps.
        /// The percent totals hold the sum of percent sizes, so two 50% rows give 100.
        /// </summary>
        private float fixedColumnsWidth;
        private float fixedRowsHeight;

        private float percentColumnsWidth;
        private float percentRowsHeight;

    #endregion

    #region Constructors and Destructors

        private Grid(State state, XmlNode node)
            : base(state, node) {
            if (node == null) {
                return;
            }
            GuiReader.TryGetFloatAttribute(node, "horizontalGap", out horizontalGap, 0f);
            GuiReader.TryGetFloatAttribute(node, "verticalGap", out verticalGap, 0f);
        }

        public Grid(Grid other)
            : base(other) {}

    #endregion

    #region Properties

        public float GetFixedColumnsWidth() {
            return fixedColumnsWidth;
        }

        private void SetFixedColumnsWidth(float value) {
            fixedColumnsWidth = value;
        }

        public float GetFixedRowsHeight() {
            return fixedRowsHeight;
        }

        private void SetFixedRowsHeight(float value) {
            fixedRowsHeight = value;
        }

        public float GetHorizontalGap() {
            return horizontalGap;
        }

        public float GetPercentColumnsWidth() {
            return percentColumnsWidth;
        }

        private void SetPercentColumnsWidth(float value) {
            percentColumnsWidth = value;
        }

        public float GetPercentRowsHeight() {
            return percentRowsHeight;
        }

        private void SetPercentRowsHeight(float value) {
            percentRowsHeight = value;
        }

        public float GetVerticalGap() {
            return verticalGap;
        }

    #endregion

    #region Public Properties

        protected override bool ShowsDebugBox() {
            return false;
        }

    #endregion

    #region Public Methods and Operators

        public static Control Create(State state, XmlNode node) {
            // Returns null for a null node or any node other than mx:Grid.
            return node == null || node.Name != "mx:Grid" ? null : new Grid(state, node);
        }

        public override void AddChild(Control control) {
            var grid = control as GridRow;
            if (grid != null) {
                // Remembers the row added just before this one, or null for the first row, so
                // GridRow.ComputeLayout can place this row below it.
                grid.PreviousRow = children.Count <= 0 ? null : children[children.Count - 1] as GridRow;
                base.AddChild(grid);
                return;
            }
            // Anything other than a GridRow is reported and not added.
            global::Core.Globals.ReportErrorCategory(LogCat.GUI, string.Format("'{0}' needs to be a GridRow to be able to be added to a Grid ('{1}')", control.GetId(), GetId()));
        }

        public override string ToString() {
            return base.ToString() + " hGap " + horizontalGap + " vGap " + verticalGap;
        }

    #endregion

    #region Methods

        protected override void ComputeLayout(float width, float height) {
            base.ComputeLayout(width, height);
            // Reset first, because the loop below only adds to these totals.
            SetFixedRowsHeight(0f);
            SetPercentRowsHeight(0f);
            SetFixedColumnsWidth(0f);
            SetPercentColumnsWidth(0f);
            for (var i = 0; i < children.Count; i++) {
                var control = children[i];
                if (control.GetHeight().HasValue) {
                    if (control.HeightInPercent) {
                        SetPercentRowsHeight(GetPercentRowsHeight() + control.GetHeight().Value);
                    }
                    else {
                        SetFixedRowsHeight(GetFixedRowsHeight() + control.GetHeight().Value);
                    }
                    // A gap is counted once between each pair of rows, and only for rows that have
                    // a height. Rows of 100 px and 50% with a 5 px gap give fixed 105 and percent
                    // 50.
                    if (i > 0) {
                        SetFixedRowsHeight(GetFixedRowsHeight() + verticalGap);
                    }
                }
                // Column widths come from the first row only. GridRow.AddChild makes later rows'
                // cells copy the widths above them.
                if (i == 0) {
                    var items = control.GetChildren();
                    for (var j = 0; j < items.Count; j++) {
                        var current = items[j];
                        if (current.GetWidth().HasValue) {
                            if (current.WidthInPercent) {
                                SetPercentColumnsWidth(GetPercentColumnsWidth() + current.GetWidth().Value);
                            }
                            else {
                                SetFixedColumnsWidth(GetFixedColumnsWidth() + current.GetWidth().Value);
                            }
                            if (j > 0) {
                                SetFixedColumnsWidth(GetFixedColumnsWidth() + horizontalGap);
                            }
                        }
                    }
                }
            }
        }

    #endregion
    }
}
