/*
 * Drags a canvas's scroll position along one axis and releases it either as a tap or as a decaying
 * inertial glide. OnBegan records the starting scroll position and clears velocity. The drag
 * handlers lock the gesture once the delta passes DragThreshold, then set the scroll position to
 * that start plus the delta. OnEnded picks among three outcomes: report a tap through
 * PositionChanged, stop, or hand off to inertia by setting the Cancelled phase. OnCancelled then
 * adds the velocity to the scroll position and shrinks it until the factor runs out.
 */
using System;

using UnityEngine;

using Magic.Gui.Unity.Controls ;

namespace ColorPicking
{
	public class SnapDragControl : PointerGesture
	{
		private const float MinInertiaVelocity = 1f ;
		private const float DragThreshold = 10f ;
		private const float InertiaDuration = 0.8f ;

		/// <summary>
		/// Raised only from the tap branch of OnEnded, with the start point in canvas content
		/// coordinates.
		/// </summary>
		public Action<Vector2> PositionChanged ;

		/// <summary>
		/// Set by OnIdle and cleared only in OnCancelled; together with an unlocked gesture, it
		/// marks a release as a tap.
		/// </summary>
		private bool wasIdle ;
		private float velocity ;
		private float inertiaFactor ;
		private float inertiaVelocity ;

		public SnapDragControl( Magic.Gui.Unity.Controls.Canvas canvas, GestureAxis axis = GestureAxis.Horizontal) : base(canvas, axis)
		{
		}

		public override void Initialize ()
		{
			base.Initialize () ;

			// The hit area starts as the active canvas bounds and takes the owner's content size
			// on the cross axis, but only when that size is positive.
			hitArea = activeCanvas.GetBounds () ;
			if (axis == GestureAxis.Horizontal) {
				if (ownerCanvas.GetContentRect ().height > 0f)
					hitArea.height = ownerCanvas.GetContentRect ().height ;
			} else if (ownerCanvas.GetContentRect ().width > 0f) {
				hitArea.width = ownerCanvas.GetContentRect ().width ;
			}
		}

		protected override void OnHorizontalDrag (float deltaTime)
		{
			base.OnHorizontalDrag (deltaTime) ;

			float offsetDelta = currentState.delta.x - previousState.delta.x ;
			if (offsetDelta != 0f) {
				// Direction is the opposite of the sign of the delta change, and it is left
				// unchanged on a frame without movement.
				currentState.currentDirection = (offsetDelta > 0f) ? GestureDirection.Negative : GestureDirection.Positive ;
			}

			float positionDelta = currentState.position.x - previousState.position.x ;
			if (positionDelta != 0f) {
				// Velocity keeps the last nonzero per-frame pointer movement, so a pause just
				// before release does not zero the inertia.
				velocity = positionDelta ;
			}

			// After the threshold is crossed, the lock keeps the drag active even if the delta
			// falls back under it. The delta is also shifted by DragThreshold times the
			// direction's integer value.
			if (currentState.isLocked || Math.Abs (currentState.delta.x) > DragThreshold) {
				currentState.delta.x = currentState.delta.x + DragThreshold * (int) currentState.currentDirection ;
				currentState.isLocked = true ;

				float position = lastPosition.x + currentState.delta.x ;
				ownerCanvas.scrollPosition.x = position ;
			}
		}

		protected override void OnVerticalDrag (float deltaTime)
		{
			base.OnVerticalDrag (deltaTime) ;

			float offsetDelta = currentState.delta.y - previousState.delta.y ;
			if (offsetDelta != 0f) {
				currentState.currentDirection = (offsetDelta > 0f) ? GestureDirection.Negative : GestureDirection.Positive ;
			}

			float positionDelta = currentState.position.y - previousState.position.y ;
			if (positionDelta != 0f) {
				velocity = positionDelta ;
			}

			if (currentState.isLocked || Math.Abs (currentState.delta.y) > DragThreshold) {
				currentState.delta.y = currentState.delta.y + DragThreshold * (int) currentState.currentDirection ;
				currentState.isLocked = true ;

				float position = lastPosition.y + currentState.delta.y ;
				ownerCanvas.scrollPosition.y = position ;
			}
		}

		protected override void OnIdle (float deltaTime)
		{
			base.OnIdle (deltaTime) ;

			wasIdle = true ;
		}

		protected override void OnEnded (float deltaTime)
		{
			base.OnEnded (deltaTime) ;

			// The factor starts at 0.8, and OnCancelled subtracts deltaTime/0.8 from it on each
			// call, so inertia lasts about 0.64 s of frame time.
			inertiaFactor = InertiaDuration ;
			currentState.distance += deltaTime ;

			// A tap is an idle gesture that never locked. A release at 1 unit per frame or slower
			// just stops. Anything faster stores its velocity for the glide.
			if (wasIdle && !currentState.isLocked) {
				NotifyPosition () ;
				currentState.phase = GesturePhase.None ;
			} else if (Math.Abs (velocity) <= MinInertiaVelocity) {
				currentState.phase = GesturePhase.None ;
			} else {
				inertiaVelocity = velocity ;
				currentState.phase = GesturePhase.Cancelled ;
			}

			// This reset must stay after NotifyPosition, which reads startPoint.
			currentState.startPoint = Vector2.zero ;
			currentState.isLocked = false ;
		}

		protected override void OnCancelled (float deltaTime)
		{
			base.OnCancelled (deltaTime) ;

			wasIdle = false ;

			if (axis == GestureAxis.Horizontal) {
				// The current velocity is applied before it decays, so the first glide frame moves
				// by the full release velocity.
				ownerCanvas.scrollPosition.x = ownerCanvas.scrollPosition.x + velocity ;
			} else {
				ownerCanvas.scrollPosition.y = ownerCanvas.scrollPosition.y + velocity ;
			}

			inertiaFactor -= deltaTime / InertiaDuration ;
			if (inertiaFactor < 0f) {
				currentState.phase = GesturePhase.None ;
				return ;
			}

			// Example: with a release velocity of 20 and deltaTime 0.016, the factor becomes 0.78
			// and the next step is 15.6.
			velocity = inertiaVelocity * inertiaFactor ;
		}

		protected override void OnBegan (float deltaTime)
		{
			base.OnBegan (deltaTime) ;

			// Clearing velocity keeps a new press that does not move from inheriting the previous
			// glide.
			velocity = 0f ;
			lastPosition = ownerCanvas.scrollPosition ;
		}

		public override void Dispatch (float deltaTime)
		{
			base.Dispatch (deltaTime) ;
		}

		private void NotifyPosition ()
		{
			Vector2 position = currentState.startPoint ;
			if (isTouchDevice) {
				// On touch devices, y is flipped against Screen.height before the active canvas's
				// scroll offset is added.
				position.y = Screen.height - position.y ;
			}

			position += activeCanvas.scrollPosition ;

			if (PositionChanged != null) {
				PositionChanged (position) ;
			}
		}
	}
}
