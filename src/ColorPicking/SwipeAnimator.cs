/*
 * Turns pointer gestures on a root canvas into a paged scroll over a row or column of item
 * controls. The constructor skips the first canvas found under the root and takes the next as the
 * viewport (activeCanvas), then does the same inside it to find the content canvas; Refresh then
 * collects the content canvas's item children. While dragging, the content canvas follows the
 * pointer once the drag passes a threshold. On release, OnEnded estimates a jump in items from the
 * release speed, and ResolveSwipe turns that or a tap into a target item for SnapTo. SnapTo
 * records the target and sets the phase to Cancelled, after which OnCancelled eases the canvas
 * toward that item frame by frame. Dispatch blocks item buttons during a locked drag and fades
 * items near the viewport edges.
 */
using System.Linq;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Core;

namespace ColorPicking
{
    /// <summary>
    /// The SwipeAnimator takes a canvas root as parameter which (of controls) will be shifted either vertically or horziontally thus creating a scroll effect.
    /// The CanvasRoot should contain a viewport canvas which acts as a visibility mask and a content canvas which will be shifted & animated.
    /// </summary>
    public class SwipeAnimator : PointerGesture
    {
        /// <summary>
        /// Chooses which point of an item along the axis (its start, middle or end) is lined up
        /// with the same point of the viewport. AxisPosition and the rAdd term of
        /// CalculateTargetIndex both read it.
        /// </summary>
        public enum SnapAlignment
        {
            Center,    // default
            Start,     // leading
            End     // trailing
        };

        /// <summary>
        /// Pixels of delta along the axis before a drag starts moving the content, and the least
        /// total delta for ResolveSwipe to accept a computed jump.
        /// </summary>
        protected const int DragThreshold = 30;
        /// <summary>
        /// Raised by SnapTo on the tap path when no transfer happens, with the item under the press
        /// start point (possibly null) and that point.
        /// </summary>
        public System.Action<Control, Vector2> ControlDropped;
        /// <summary>
        /// When true, a tap on an item other than the current one moves to that item instead of
        /// raising ControlDropped.
        /// </summary>
        public bool AllowTransfer = true;
        /// <summary>
        /// Receives the new index and then the old one; the old one is -1 before the first snap.
        /// </summary>
        public System.Action<int, int> IndexChanged;
        public bool CanSwipe = true;
        private Magic.Gui.Unity.Controls.Canvas contentCanvas;
        /// <summary>
        /// The first item's axis size times the item count, so items are treated as equally sized;
        /// it is 0 with no items.
        /// </summary>
        protected float ContentSize;

        /// <summary>
        /// Stays -1 until the first SnapTo; next and previous navigation count from it.
        /// </summary>
        private int currentIndex = -1;
        private Control currentItem;
        /// <summary>
        /// The canvas moves only by whole units, so the fractional part of each easing step is
        /// carried into the next frame here.
        /// </summary>
        private float moveRemainder;
        private Magic.Gui.Unity.Controls.Image selectedDot;
        private System.Collections.Generic.List<Control> items;
        /// <summary>
        /// Scales the easing step in OnCancelled and divides the release speed in
        /// CalculateTargetIndex.
        /// </summary>
        private float snapSpeed = 4f;
        protected SnapAlignment Alignment;
        private bool buttonsActive;
        /// <summary>
        /// Every button nested inside an item, collected so Dispatch can block them all while a
        /// drag is locked.
        /// </summary>
        private System.Collections.Generic.List<Magic.Gui.Unity.Controls.Button> itemButtons;
        private Magic.Gui.Unity.Controls.Image dotsImage;
        private Magic.Gui.Unity.Controls.Button lessButton;
        private Magic.Gui.Unity.Controls.Button moreButton;

        /// <summary>
        /// The content canvas must be found before Refresh runs, because Refresh reads its
        /// children.
        /// </summary>
        public SwipeAnimator(Magic.Gui.Unity.Controls.Canvas canvasRoot, GestureAxis orientation = GestureAxis.Horizontal, SnapAlignment snapPositionType = SnapAlignment.Center) : base(canvasRoot, orientation)
        {
            Alignment = snapPositionType;
            ContentSize = 0f;

            // Get viewport canvas
            var canvases = canvasRoot.GetAllControlsByType<Magic.Gui.Unity.Controls.Canvas>();
            // The first match is dropped, and the next one becomes the viewport.
            canvases.RemoveFirst();

            activeCanvas = canvases.FirstOrDefault();

            // Get content canvas
            canvases = activeCanvas.GetAllControlsByType<Magic.Gui.Unity.Controls.Canvas>();
            canvases.RemoveFirst();
            contentCanvas = canvases.FirstOrDefault();

            if (activeCanvas == null)
                Core.Globals.ReportError("SwipeAnimator: CanvasViewport not found.", null);
            if (contentCanvas == null)
                Core.Globals.ReportError("SwipeAnimator: CanvasSwipeContent not found.", null);

            // position dots
            selectedDot = canvasRoot.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageDotSelected");
            // Stays hidden until the first SnapTo shows and positions it.
            if(selectedDot != null)
                selectedDot.Visible = false;

            // init content
            Refresh();

            // Its x position is the origin from which SnapTo places the selected dot.
            dotsImage = canvasRoot.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageDots");

            // Get buttons
            moreButton = canvasRoot.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonSwipeMore");
            // Both buttons are optional; when present they step to the next or previous item and
            // are enabled or disabled by SnapTo at the ends.
            if (moreButton != null)
                moreButton.OnClick = OnMoreClicked;
            lessButton = canvasRoot.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonSwipeLess");
            if (lessButton != null)
                lessButton.OnClick = OnLessClicked;
        }

        /// <summary>
        /// Recomputes ContentSize as Refresh does, then offsets the content canvas by 30% of it.
        /// For example, 5 items 200 wide give a ContentSize of 1000 and a shift of 300 along the
        /// axis.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // init content
            var objSize = 0f;
            if (items.Count > 0)
                objSize = AxisSize(items[0]);
            ContentSize = objSize * items.Count;
            Core.Globals.LogCategoryTrace(LogCat.GUI, "content size: " + ContentSize + " mObject count: " + items.Count);

            // Move the content canvas so that the first piece is placed inside the viewport canvas
            if (axis == GestureAxis.Horizontal)
                contentCanvas.MoveToX(contentCanvas.GetBounds().x + ContentSize * 0.3f);
            else
                contentCanvas.MoveToY(contentCanvas.GetBounds().y + ContentSize * 0.3f);
        }

        /// <summary>
        /// The direction comes from the change in delta since the previous frame, and the speed is
        /// that change divided by scaleWidth.
        /// </summary>
        protected override void OnHorizontalDrag(float scaleWidth)
        {
            base.OnHorizontalDrag(scaleWidth);
            var diff = currentState.delta.x - previousState.delta.x;
            if (diff != 0f)
                currentState.currentDirection = diff > 0f ? GestureDirection.Positive : GestureDirection.Negative;

            // speed for inertia
            currentState.speed = diff / scaleWidth;
            // Distance is reset on every drag frame, so after OnEnded adds its frame time it holds
            // only the time since the last drag. CalculateTargetIndex divides by this value.
            currentState.distance = 0f;
            currentState.lastPoint = currentState.position;

            // move while dragging
            if (currentState.isLocked || Mathf.Abs(currentState.delta.x) > DragThreshold)
            {
                if (!currentState.isLocked)
                {
                    currentState.lastDirection = currentState.currentDirection;
                    currentState.isLocked = true;
                }

                // Offset by the threshold, with its sign taken from the latched direction's
                // integer value.
                float moveDiff = DragThreshold * (int) currentState.lastDirection;

                // Can we move the content canvas at all?
                var xStart = lastPosition.x + currentState.delta.x + moveDiff;
                if (items.Count > 0)
                {
                    float xMin = AxisPosition(activeCanvas);
                    Control lastControl = items[items.Count - 1];
                    float xContentMin = base.AxisPosition(items[0]);
                    float xContentMax = base.AxisPosition(lastControl) + AxisSize(lastControl);
                    // The canvas moves only while the first item's start lies at or before the
                    // viewport's alignment point and the last item's end lies at or after it. Once
                    // an edge passes that point, further drag frames leave the canvas where it is.
                    if (xContentMin <= xMin && xContentMax >= xMin)
                        contentCanvas.MoveToX(xStart);
                }
            }
        }

        /// <summary>
        /// Works like the horizontal drag but with no content-edge check.
        /// </summary>
        protected override void OnVerticalDrag(float scaleHeight)
        {
            base.OnVerticalDrag(scaleHeight);
            var diff = currentState.delta.y - previousState.delta.y;
            if (diff != 0f)
                currentState.currentDirection = diff > 0f ? GestureDirection.Positive : GestureDirection.Negative;

            // speed for inertia
            currentState.speed = diff/scaleHeight;
            currentState.distance = 0f;
            currentState.lastPoint = currentState.position;

            // move while dragging
            if (currentState.isLocked || Mathf.Abs(currentState.delta.y) > DragThreshold)
            {
                if (!currentState.isLocked)
                {
                    currentState.lastDirection = currentState.currentDirection;
                    currentState.isLocked = true;
                }
                float moveDiff = DragThreshold * (int) currentState.lastDirection;
                // On touch devices the y delta is negated before being applied.
                int invertVertical = isTouchDevice ? -1 : 1;
                var yStart = lastPosition.y + (currentState.delta.y + moveDiff)*invertVertical;
                contentCanvas.MoveToY(yStart);
            }
        }

        /// <summary>
        /// The lock is cleared and this frame's time is added before the target is computed.
        /// startPoint is cleared only afterwards, because ResolveSwipe and SnapTo still read it.
        /// </summary>
        protected override void OnEnded(float iX)
        {
            base.OnEnded(iX);
            currentState.isLocked = false;
            currentState.distance += iX;

            // Which object has to be shown?
            int objDiff = CalculateTargetIndex();
            ResolveSwipe(objDiff);
            currentState.startPoint = Vector2.zero;
        }

        /// <summary>
        /// Each call moves the canvas by the distance between the viewport's and the current item's
        /// alignment points, times frame time times snapSpeed. For example, a gap of 100 with a
        /// frame time of 0.016 gives 6.4: the canvas moves 6 and 0.4 is kept.
        /// </summary>
        protected override void OnCancelled(float iX)
        {
            base.OnCancelled(iX);

            // Position Content with easeInOut
            float diff = AxisPosition(activeCanvas) - AxisPosition(currentItem);
            // Within half a unit the phase goes back to None, which ends the easing.
            if (System.Math.Abs(diff) <= 0.5f)
                currentState.phase = GesturePhase.None;

            float add = diff*iX*snapSpeed;
            moveRemainder += add;
            int moveDiff = 0;
            if (UnityEngine.Mathf.Abs(moveRemainder) > 1f)
            {
                moveDiff = (int) moveRemainder;
                moveRemainder = moveRemainder - moveDiff;
            }

            if(axis == GestureAxis.Horizontal)
                contentCanvas.MoveToX(contentCanvas.GetBounds().x + moveDiff);
            else
                contentCanvas.MoveToY(contentCanvas.GetBounds().y + moveDiff);
        }

        protected override void OnBegan(float iX)
        {
            base.OnBegan(iX);
            // Clearing the remainder stops leftover easing from a previous snap leaking into this
            // gesture. lastPosition anchors the drag.
            moveRemainder = 0f;
            lastPosition = new Vector2(contentCanvas.GetBounds().x, contentCanvas.GetBounds().y);
        }

        /// <summary>
        /// With no items, it returns before the base class processes the gesture at all.
        /// </summary>
        public override void Dispatch(float iX)
        {
            // nothing to do
            if (items.Count == 0)
                return;

            base.Dispatch(iX);

            // switch between two sets of buttons
            buttonsActive = !currentState.isLocked;
            for (int i = 0; i < itemButtons.Count; i++)
                itemButtons[i].CanActivate = buttonsActive;

            // reposition content
            UpdateVisibility();
        }

        // Calculate the difference in content objects to the current values
        protected virtual int CalculateTargetIndex()
        {
            // Takes the larger in magnitude of two speeds: the movement since the last drag frame
            // divided by the elapsed time, and the last per-frame drag speed. f is then forced to
            // -|f|, giving rDist = -|f|/snapSpeed. For example, with Center, items 200 wide and
            // snapSpeed 4, f = 1200 gives rDist -300 and r = (-300 + 100) / 200 = -1, a jump of
            // one item. f = 100 gives r = 0.375, which rounds to 0.
            var toucheMovement = currentState.position - currentState.lastPoint;

            // determines the touch speed
            float f = AxisOf(toucheMovement) / currentState.distance;
            Core.Globals.LogCategoryTrace(LogCat.GUI, "posdiff: " + toucheMovement + " time: " + currentState.distance + " speed: " + f + " movedSpeed: " + currentState.speed);
            f = Mathf.Abs(f) < Mathf.Abs(currentState.speed) ? currentState.speed : f;
            // The sign of the raw speed sets the direction of the jump, since f loses its sign on
            // the next step.
            bool bMoveLeft = f > 0f;

            // determine the rate according to touch speed
            f *= f > 0f ? -1 : 1;

            // movement defined by speed
            float rDist = f/snapSpeed;

            // single content obj size
            float sObjSize = ContentSize/items.Count;

            // addition for leading and trailing snap types
            float rAdd = sObjSize*0.5f;
            if (Alignment == SnapAlignment.Start)
                rAdd = 0f;
            else if (Alignment == SnapAlignment.End)
                rAdd = sObjSize;

            // determine number of pieces the canvas should move
            float r = (rDist + rAdd)/sObjSize;
            // The rounded count is given the swipe direction's sign and then negated, except for
            // vertical drags on touch devices.
            var objectDiff = UnityEngine.Mathf.RoundToInt(r);
            objectDiff *= bMoveLeft ? -1 : 1;
            Core.Globals.LogCategoryTrace(LogCat.GUI, "distance: " + rDist + " single content size: " + sObjSize + " addition: " + rAdd + " objectDiff: " + objectDiff);
            if (!isTouchDevice || axis != GestureAxis.Vertical)
                objectDiff *= -1;
            return objectDiff;
        }

        /// <summary>
        /// Hides the base method and returns the item's alignment point. For an item at 400 and 200
        /// wide, that is 400 for Start, 600 for End and 500 for Center. Calls made through the base
        /// type still get the base result.
        /// </summary>
        protected new float AxisPosition(Control obj)
        {
            var xOrYPos = base.AxisPosition(obj);
            var objSize = AxisSize(obj);
            if (Alignment == SnapAlignment.Start)
            {
                return xOrYPos;
            }
            if (Alignment == SnapAlignment.End)
            {
                return xOrYPos + objSize;
            }
            else
            {
                return xOrYPos + (objSize * 0.5f);
            }
        }

        // Get the next surrounding control of the content canvas
        protected virtual Control FindNearestItem(bool bL, out int sX)
        {
            // Check, if we are closer to a neighbour control in the direction.
            var xMiddle = base.AxisPosition(activeCanvas) + AxisSize(activeCanvas) * 0.5f;
            // The reference point is the viewport's middle, moved by 30% of the first item's size
            // against the given direction. For example, a viewport from 0 to 600 with items 200
            // wide gives 300 - 60 = 240 when bL is true.
            var offset = AxisSize(items[0]) * 0.3f;
            xMiddle += offset * (bL ? -1 : 1);

            // A value of -1 marks that no item has been measured yet. On a tie, the earlier index
            // is kept.
            float minDist = -1;
            Control closestControl = null;
            int closestIdx = -1;
            for (int i = 0; i < items.Count; i++)
            {
                var c = items[i];
                var objMiddle = base.AxisPosition(c) + AxisSize(c) * 0.5f;
                var dist = Mathf.Abs(xMiddle - objMiddle);
                if (minDist < 0f)
                {
                    minDist = dist;
                    closestControl = c;
                    closestIdx = i;
                }
                else
                {
                    if (dist < minDist)
                    {
                        minDist = dist;
                        closestControl = c;
                        closestIdx = i;
                    }
                }
            }
            sX = closestIdx;
            return closestControl;
        }

        // Move the content canvas in index direction
        protected virtual void ResolveSwipe(int objDiff)
        {
            // A computed jump counts only when the total drag passed the threshold; otherwise it
            // falls through to the zero case below.
            if (objDiff != 0)
            {
                if (Mathf.Abs(AxisOf(currentState.delta)) <= DragThreshold)
                    objDiff = 0;
                else
                {
                    // The target is clamped to the list. For example, index 3 plus a jump of 4
                    // with 5 items snaps to index 4.
                    var destIdx = currentIndex + objDiff;
                    destIdx = destIdx >= 0 ? destIdx : 0;
                    destIdx = destIdx < items.Count ? destIdx : items.Count - 1;
                    SnapTo(items[destIdx], destIdx, true);
                }
            }

            // If there was movement, the canvas snaps to the nearest item, biased toward the drag
            // direction. When that is the current item and the move stayed under the threshold,
            // false is passed, which sends SnapTo down its tap path.
            if (objDiff == 0)
            {
                // The user has probably tapped an unmovable object
                if (AxisOf(currentState.delta) != 0f)
                {
					if (axis == GestureAxis.Vertical)
                    {
                        // This negates currentState.delta itself, not a copy, so its sign matches
                        // the direction convention FindNearestItem expects.
                        currentState.delta *= isTouchDevice ? -1 : 1;
                    }

                    var bLeft = AxisOf(currentState.delta) > 0f;
                    int neighbourIdx;
                    Control neighbour = FindNearestItem(bLeft, out neighbourIdx);
                    var doAction = true;
                    if (neighbour == currentItem && Mathf.Abs(AxisOf(currentState.delta)) <= DragThreshold)
                        doAction = false;

                    SnapTo(neighbour, neighbourIdx, doAction);
                }
                else
                {
                    // With no movement, the gesture is a tap at the press start point. toMoveDir
                    // comes out false only when the tapped item is the current one. If nothing was
                    // hit, the current item is resnapped with true.
                    Vector2 releasedPos = currentState.startPoint;
                    var releasedObj = GetItemAtScreenPosition(ref releasedPos);
                    int releasedIdx = 0;
                    bool releaseOutsideButton;
                    if (releasedObj != null)
                    {
                        releaseOutsideButton = currentItem != releasedObj;
                        for (int i = 0; i < items.Count; i++)
                            if (items[i] == releasedObj)
                            {
                                releasedIdx = i;   
                                break;
                            }
                    }
                    else
                    {
                        // A tap that hits nothing while no item is current leaves everything
                        // unchanged.
                        if (currentItem == null)
                            return;
                        releasedObj = currentItem;
                        releasedIdx = currentIndex;
                        releaseOutsideButton = true;
                    }

                    SnapTo(releasedObj, releasedIdx, releaseOutsideButton);
                }
            }
        }

        // Move to the content object that is related to the given control
        public void MoveTo(Control target)
        {
            if (target == null)
                return;

            // Finds the item by reference; if it is not in the list, the call only writes a trace.
            for (int i = 0; i < items.Count; i++)
                if (items[i] == target)
                {
                    TrySnapToIndex(i);
                    return;
                }

            Core.Globals.LogCategoryTrace(LogCat.GUI, "SwipeAnimator MoveTo " + target.GetId() + " not found");
        }

        // Move to the content object with the given index
        public bool TrySnapToIndex(int idx)
        {
            // An out-of-range index changes nothing and returns false, which also stops the next
            // and previous actions at the ends.
            if (idx < 0 || idx >= items.Count)
                return false;

            var aTarget = items[idx];

            // First step to animate the content canvas
            SnapTo(aTarget, idx, true);

            return true;
        }

        /// <summary>
        /// Hides the base member and steps to the next item; wasReset is set only when that step
        /// happened.
        /// </summary>
        public new void Phase()
        {
            // First step: Check, if the content is allowed to move first
            if (TrySnapToIndex(currentIndex + 1))
                wasReset = true;
        }

        public void SnapToPrevious()
        {
            // First step: Check, if the content is allowed to move first
            if (TrySnapToIndex(currentIndex - 1))
                wasReset = true;
        }

        // Gather all buttons that will be disabled while content is moving
        private System.Collections.Generic.List<Magic.Gui.Unity.Controls.Button> CollectButtons(Control container)
        {
            // Depth-first: a button is added, and its own descendants are searched as well.
            var buttons = new System.Collections.Generic.List<Magic.Gui.Unity.Controls.Button>();
            foreach (var c in container.GetChildren())
            {
                if (c is Magic.Gui.Unity.Controls.Button)
                    buttons.Add(c as Magic.Gui.Unity.Controls.Button);
                buttons.AddRange(CollectButtons(c));
            }
            return buttons;
        }

        // Is called, when the number of buttons changes
        public void Refresh()
        {
            // Get content controls
            items = new System.Collections.Generic.List<Control>();
            // Only direct children of the content canvas whose ids start with "Content" or
            // "CanvasContent" become items. Buttons are still gathered from anywhere inside them.
            itemButtons = new System.Collections.Generic.List<Magic.Gui.Unity.Controls.Button>();
            foreach (var c in contentCanvas.GetChildren())
            {
                if (c.GetId().StartsWith("Content") || c.GetId().StartsWith("CanvasContent"))
                {
                    items.Add(c);
                    itemButtons.AddRange(CollectButtons(c));
                }
            }

            // init content
            var objSize = 0f;
            if (items.Count > 0)
                objSize = AxisSize(items[0]);
            ContentSize = objSize * items.Count;
            Core.Globals.LogCategoryTrace(LogCat.GUI, "new content size: " + ContentSize);
        }

        public void RemoveItem(Control wObject)
        {
            // Gather all content objects
            var idx = items.FindIndex(o => o.Equals(wObject));

            // If the object was found, destroy it
            if (idx >= 0)
            {
                // All objects after the object have to be moved by its height upward (vertical mode)
                for (int i = idx + 1; i < items.Count; i++)
                {
                    // In vertical mode, later items move up by the removed item's height to close
                    // the gap; horizontal mode moves nothing.
                    var o = items[i];
                    if (axis == GestureAxis.Vertical)
                        o.MoveToY(o.GetBounds().y - wObject.GetBounds().height);
                }

                foreach (var b in CollectButtons(wObject))
                    itemButtons.Remove(b);
                items.Remove(wObject);
                activeCanvas.GetChildren().Remove(wObject);
                wObject.RemoveFromParent();

                // The current index is adjusted to match. For example, removing index 1 while
                // index 2 is current gives 1, and the view resnaps. Removing the current item
                // keeps its index, unless it was last, as with index 4 of 5, which drops to 3. If
                // the list empties, the current item becomes null. Removing an item after the
                // current one leaves the index alone.
                if (idx <= currentIndex)
                {
                    if (idx < currentIndex || currentIndex >= items.Count)
                        currentIndex--;
                    if (currentIndex >= 0)
                        SnapTo(items[currentIndex], currentIndex, true);
                    else
                        currentItem = null;
                }

                // init content
                var objSize = 0f;
                if (items.Count > 0)
                    objSize = AxisSize(items[0]);
                ContentSize = objSize * items.Count;
                Core.Globals.LogCategoryTrace(LogCat.GUI, "new content size: " + ContentSize);
            }
        }

        // Get the control at the given position
        private Control GetItemAtScreenPosition(ref Vector2 mousePos)
        {
            // On touch devices, y is measured from the other edge of the screen. Because the point
            // is passed by ref, callers such as SnapTo see the converted value.
            if (isTouchDevice) mousePos.y = Screen.height - mousePos.y;

            var position = mousePos;
            return GetItemAt(position);
        }

        // Get the control at the given mouse position (NOT viewport)
        private Control GetItemAt(Vector2 position)
        {
            // Items is null until Refresh runs. The first item in list order whose bounds contain
            // the point wins.
            if (items == null)
                return null;

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].GetBounds().Contains(position))
                    return items[i];
            }
            return null;
        }

        // Set the opacity of the alpha transition controls
        private void UpdateItemVisibility(Control container)
        {
            // Check for entering/exiting animations
            var xLeft = base.AxisPosition(activeCanvas);
            // An item lying wholly outside the viewport stops updating. An item inside it gets a
            // fade only while isPending is set.
            var xRight = xLeft + AxisSize(activeCanvas);
            var xPos = AxisPosition(activeCanvas);

            var objLeft = base.AxisPosition(container);
            var objRight = objLeft + AxisSize(container);
            var objPos = AxisPosition(container);

            if (objRight < xLeft || objLeft > xRight)
            {
                container.UpdateEnabled = false;
            } else
            {
                container.UpdateEnabled = true;
                if(isPending)
                if (objPos - xPos > 0)
                {
                    // Set opacity for entering objects
                    var max = xRight + container.GetBounds().width*0.5f;
                    var full = max - xPos;
                    var local = (objPos - xPos) / full;
                    container.Tint.a = 1f - local;
                }
                else
                {
                    // Set opacity for exiting objects
                    var min = xLeft - container.GetBounds().width * 0.5f;
                    var full = (xPos - min);
                    var local = (xPos - objPos) / full;
                    container.Tint.a = 1f - local;
                }
            }

            // Recursively deal with child containers
            foreach (var c in container.GetChildren())
                UpdateItemVisibility(c);
        }

        private void UpdateVisibility()
        {
            // Children are then handled recursively, each measured against its own bounds.
            foreach (var c in items)
                UpdateItemVisibility(c);
        }

        public bool IsIdle()
        {
            // True when both delta components are under 5 pixels.
            var bIsAtCenter = UnityEngine.Mathf.Abs(currentState.delta.x) < 5f && UnityEngine.Mathf.Abs(currentState.delta.y) < 5f;
            return bIsAtCenter;
        }

        public Control CurrentItem()
        {
            return currentItem;
        }

        // Move to the new content
        private void SnapTo(Control obj, int idx, bool toMoveDir = true)
        {
            Core.Globals.LogCategoryTrace(LogCat.GUI, "Snap to: " + obj.GetId());
            // Setting the phase to Cancelled starts the easing that OnCancelled performs toward
            // this item.
            currentItem = obj;

            // Tell the AnimStep, that the content should be centered to the given object
            currentState.phase = GesturePhase.Cancelled;

            int iOld = currentIndex;
            currentIndex = idx;

            if (lessButton != null)
                lessButton.SetEnabled(currentIndex > 0);
            if (moreButton != null)
                moreButton.SetEnabled(currentIndex < items.Count - 1);

            // Position dots
            if(selectedDot != null)
            {
                selectedDot.Visible = true;
                var width = selectedDot.GetBounds().width;
                // The dot sits one dot width per index from the dots image's x, so dotsImage is
                // needed whenever selectedDot exists.
                selectedDot.MoveToX(dotsImage.GetBounds().x + width*currentIndex);
            }

            // On the tap path, tapping an item other than the current one, with transfer allowed,
            // resnaps through MoveTo, which raises IndexChanged. Otherwise ControlDropped fires,
            // and IndexChanged does not.
            if (!toMoveDir)
            {
                Vector2 releasedPos = currentState.startPoint;
                var releasedObj = GetItemAtScreenPosition(ref releasedPos);
                if (releasedObj != null && AllowTransfer && releasedObj != items[currentIndex])
                {
                    MoveTo(releasedObj);
                    return;
                }
                else
                {
                    if (ControlDropped != null)
                        ControlDropped(releasedObj, releasedPos); 
                }
            }
            else
            {
                if (IndexChanged != null)
                    IndexChanged(currentIndex, iOld);
            }
        }

        // Callback for the next button
        private void OnMoreClicked(Magic.Gui.Unity.Controls.Button button)
        {
            // The next button steps forward through Phase.
            Phase();
        }

        // Callback for the previous button
        private void OnLessClicked(Magic.Gui.Unity.Controls.Button button)
        {
            this.SnapToPrevious();
        }
    };
}
