/*
 * Tracks one pointer drag over a canvas area and turns it into a phase that subclasses react to
 * through overridable hooks. On desktop the drag comes from mouse button 0; on iOS and Android it
 * comes from a tracked touch. Initialize captures the hit area and must run before Update does
 * anything. Update then measures frame time, reads input into currentState and calls Dispatch,
 * which picks the hook for the current phase and copies currentState into previousState.
 * Subclasses read the shared GestureState and use the axis helpers to work along the chosen axis
 * only.
 */
using System;

using Magic.Gui.Unity.Controls;

using UnityEngine;
using Core;
using App.Serialization;

using Canvas = Magic.Gui.Unity.Controls.Canvas;

#pragma warning disable 618

namespace ColorPicking {
	public class PointerGesture
	{
		public enum GestureAxis
		{
			Horizontal,
			Vertical,
		}

		public enum GesturePhase
		{
			None,
			Began,
			Moved,
			Ended,
			Cancelled,
		}

		protected enum GestureDirection
		{
			Positive = 1,
			PositiveAlt = 1,
			Negative = -1,
			NegativeAlt = -1,
		}
		
		/// <summary>
		/// Snapshot of one gesture: currentState is written by input processing, and previousState
		/// holds its copy from the last dispatched frame.
		/// </summary>
		protected class GestureState
		{
			public Vector2 position = Vector2.zero;
			public bool isDragging;
			/// <summary>
			/// -1 means no finger is being followed.
			/// </summary>
			public int touchId = -1;
			public float speed;
			public GestureDirection currentDirection;
			public GestureDirection lastDirection;
			public GesturePhase phase;
			public Vector2 delta = Vector2.zero;
			public Vector2 startPoint = Vector2.zero;
			public Vector2 lastPoint = Vector2.zero;
			public float distance;
			public bool isLocked;

			public GestureState()
			{
			}

			public void CopyFrom(GestureState other)
			{
				this.position = other.position;
				this.lastDirection = other.lastDirection;
				this.touchId = other.touchId;
				this.isDragging = other.isDragging;
				this.speed = other.speed;
				this.delta = other.delta;
				this.startPoint = other.startPoint;
				this.phase = other.phase;
				this.lastPoint = other.lastPoint;
				this.distance = other.distance;
				this.isLocked = other.isLocked;
				this.currentDirection = other.currentDirection;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public GesturePhase Phase()
		{
			if (this.currentState == null) return GesturePhase.None;
			return this.currentState.phase;
		}

		/// <summary>
		/// The axis helpers return the x side (x or width) for Horizontal and the y side for
		/// Vertical, so subclass code can be written once for both axes.
		/// </summary>
		protected float AxisPosition(Control control)
		{
			if (this.axis == GestureAxis.Horizontal)
			{
				return control.GetBounds().x;
			}
			return control.GetBounds().y;
		}

		protected float AxisSize(Control control)
		{
			if (this.axis == GestureAxis.Horizontal)
			{
				return control.GetBounds().width;
			}
			return control.GetBounds().height;
		}

		protected float AxisOf(Vector2 vector)
		{
			if (this.axis != GestureAxis.Horizontal)
			{
				return vector.y;
			}
			return vector.x;
		}

		public virtual void Initialize()
		{
			this.isInitialized = true;
			// The hit area is read only here, so later moves or resizes of the canvas take effect
			// only when Initialize runs again.
			this.hitArea = this.activeCanvas.GetBounds();
		}

		protected virtual void OnHorizontalDrag(float deltaTime)
		{
		}

		protected virtual void OnVerticalDrag(float deltaTime)
		{
		}

		protected virtual void OnDrag(float deltaTime)
		{
			// Adds the frame time to the state's distance, then routes to the hook for the
			// configured axis.
			this.currentState.distance += deltaTime;

			if (this.axis == GestureAxis.Horizontal) this.OnHorizontalDrag(deltaTime);
			else this.OnVerticalDrag(deltaTime);
		}

		protected virtual void OnIdle(float deltaTime)
		{
		}

		protected virtual void OnEnded(float deltaTime)
		{
		}

		protected virtual void OnCancelled(float deltaTime)
		{
		}

		protected virtual void OnBegan(float deltaTime)
		{
		}

		public virtual void Update()
		{
			if (!this.isInitialized) return;

			// Input is read only after a frame with no key held has been seen, so a press still
			// held from before the gesture existed is not taken as its start.
			if (!this.hasStarted && !InputHelper.AnyKey()) this.hasStarted = true;

			if (!this.hasStarted) return;

			// lastTime starts at -1, so the first counted frame yields 0 seconds, which Dispatch
			// ignores.
			if (this.lastTime < 0f) this.lastTime = Globals.AppTime();
			float num = Globals.AppTime() - this.lastTime;
			this.lastTime = Globals.AppTime();

			// A pending reset clears the drag fields and skips input for this frame; phase is left
			// as it was.
			if (this.wasReset)
			{
				this.wasReset = false;
				this.currentState.isDragging = false;
				this.currentState.startPoint = Vector2.zero;
				this.currentState.delta = Vector2.zero;
				this.currentState.distance = 0f;
				this.currentState.lastDirection = 0;
				this.currentState.touchId = -1;
				return;
			}

			if (this.isTouchDevice) this.ProcessTouches();
			else this.ProcessMouse();

			this.Dispatch(num);
		}

		public virtual void Dispatch(float deltaTime)
		{
			// A zero frame time runs no hook and leaves previousState unchanged.
			if (deltaTime == 0f) return;

            // Logs only when the phase differs from the last dispatched frame.
            if (this.currentState.phase != this.previousState.phase)
                Globals.LogCategoryTrace(LogCat.GUI, string.Empty + this.currentState.phase);

			// The phase persists between frames, so the matching hook runs on every frame. For the
			// mouse, OnIdle runs until a press, and OnEnded runs after a release until the next
			// press.
			if (this.currentState.phase == GesturePhase.None) this.OnIdle(deltaTime);
			else if (this.currentState.phase == GesturePhase.Began) this.OnBegan(deltaTime);
			else if (this.currentState.phase == GesturePhase.Moved) this.OnDrag(deltaTime);
			else if (this.currentState.phase == GesturePhase.Ended) this.OnEnded(deltaTime);
			else if (this.currentState.phase == GesturePhase.Cancelled) this.OnCancelled(deltaTime);
			
			this.previousState.CopyFrom(this.currentState);
		}

		private void ProcessMouse()
		{
			// Release is checked first, so a drag ends even if the pointer has left the hit area.
			if (this.currentState.isDragging && Input.GetMouseButtonUp(0))
			{
				this.currentState.phase = GesturePhase.Ended;
				this.currentState.position = Control.GetMousePosition();
				this.currentState.isDragging = false;
			}
			else if (Input.GetMouseButtonDown(0) && this.hitArea.Contains(Control.GetMousePosition()) && this.acceptsInput)
			{
				this.currentState.phase = GesturePhase.Began;
				this.currentState.position = Control.GetMousePosition();
				this.currentState.startPoint = this.currentState.position;
				this.currentState.lastPoint = this.currentState.position;
				this.currentState.isDragging = true;
			}
			else if (this.currentState.isDragging)
			{
				this.currentState.phase = GesturePhase.Moved;
				this.currentState.position = Control.GetMousePosition();
				// delta is the offset from the drag start, not from the last frame; e.g. start
				// (100,50) and now (130,45) give (30,-5).
				this.currentState.delta = this.currentState.position - this.currentState.startPoint;
			}   
		}

		private void ProcessTouches()
		{
			// Only one finger is followed. Other fingers are ignored, except a new one beginning
			// inside the hit area, which takes over tracking.
			for (int i = 0; i < RootNode.TouchInputs.Length; i++)
			{
				Touch touch = RootNode.TouchInputs[i];
				Vector2 vector = touch.position;
				int fingerId = touch.fingerId;
				if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				{
					// Canceled ends the gesture the same way as Ended, and either changes the
					// phase only while the tracked finger is in Began or Moved.
					if (fingerId == this.currentState.touchId)
					{
						if (this.currentState.phase == GesturePhase.Moved || this.currentState.phase == GesturePhase.Began)
						{
							this.currentState.phase = GesturePhase.Ended;
							this.currentState.position = vector;
							this.currentState.touchId = -1;
						}
					}
				}
				else if ((touch.phase == TouchPhase.Began && this.hitArea.Contains(Control.GetMousePosition())) || fingerId == this.currentState.touchId)
				{
					// The finger is adopted even when acceptsInput is false; in that case its
					// moves count only if a gesture was already under way.
					this.currentState.touchId = fingerId;
					if (touch.phase == TouchPhase.Began && this.acceptsInput)
					{
                        this.currentState.phase = GesturePhase.Began;
                        this.currentState.position = vector;
                        this.currentState.startPoint = vector;
                        this.currentState.lastPoint = vector;
                    }
                    else if (this.currentState.phase == GesturePhase.Began || this.currentState.phase == GesturePhase.Moved)
                    {
                        this.currentState.phase = GesturePhase.Moved;
                        this.currentState.delta = vector - this.currentState.startPoint;
                        this.currentState.position = vector;
                    }
                }
            }
        }

        public bool isPending;
        protected bool wasReset;

        protected Canvas activeCanvas;

        protected Vector2 lastPosition;
        protected Rect hitArea;
        protected bool isTouchDevice;
        protected bool isInitialized;

        public bool acceptsInput = true;

        protected GestureAxis axis;
        protected GestureState currentState;
        protected GestureState previousState;
        protected Canvas ownerCanvas;
        protected float lastTime;
        protected bool hasStarted;

        /// <summary>
        /// The owner canvas is also the active canvas, and touch mode is chosen once from the
        /// runtime platform.
        /// </summary>
        public PointerGesture(Canvas canvas, GestureAxis gestureAxis = GestureAxis.Horizontal)
        {
            this.axis = gestureAxis;
            this.ownerCanvas = canvas;
            this.activeCanvas = this.ownerCanvas;
            this.hasStarted = false;
            this.lastTime = -1f;
            this.wasReset = false;
            this.currentState = new GestureState();
            this.previousState = new GestureState();
            this.isTouchDevice = (Application.platform == RuntimePlatform.IPhonePlayer ||
                        Application.platform == RuntimePlatform.Android);
        }
    }
}
