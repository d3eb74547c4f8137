/*
 * Adds mouse-wheel stepping to the swipe animator on non-touch devices. A wheel movement sets a
 * fixed nonzero delta and resolves a swipe of ScrollStep items before the base animator runs its
 * frame.
 */
using UnityEngine;

using Magic.Gui.Unity.Controls ;

namespace ColorPicking
{
	public class ScrollWheelControl : SwipeAnimator
	{
		public int ScrollStep = 1 ;

		public ScrollWheelControl( Magic.Gui.Unity.Controls.Canvas canvas, PointerGesture.GestureAxis axis = PointerGesture.GestureAxis.Horizontal, SwipeAnimator.SnapAlignment alignment = SwipeAnimator.SnapAlignment.Center) : base(canvas, axis, alignment)
		{
		}

		protected override int CalculateTargetIndex ()
		{
			return base.CalculateTargetIndex () ;
		}

		public override void Dispatch (float deltaTime)
		{
			if (!isTouchDevice) {
				// Wheel up moves back by ScrollStep and wheel down moves forward, so a ScrollStep
				// of 2 skips two items per notch.
				if (Input.GetAxis ("Mouse ScrollWheel") > 0f) {
					currentState.delta = new Vector2 (31f, 31f) ;
					ResolveSwipe (-ScrollStep) ;
				}

				if (Input.GetAxis ("Mouse ScrollWheel") < 0f) {
					currentState.delta = new Vector2 (31f, 31f) ;
					ResolveSwipe (ScrollStep) ;
				}
			}

			base.Dispatch (deltaTime) ;
		}
	}
}
