/*
 * Slides a canvas between the screen height and its own bottom position as a toggle button opens
 * and closes it. closingThreshold runs from 0 (hidden) to 1 (shown). userOpenState holds the
 * requested direction, or null when at rest. Toggle sets the direction, and Update must be called
 * each frame to advance the value and move the canvas. The state-change helpers block buttons for
 * the 0.25 s animation before acting. The slide end points are captured only by Update(true).
 */
using System;

using App.Serialization;
using Core;
using Magic.Gui.Unity.Controls;

namespace Records {

  public class ButtonFadeController {

    public bool IsHidden { get { return this.closingThreshold == 0.0f; } }

    /// <summary>
    /// Exact comparisons hold because Clamp01 in Update pins the value to 0 or 1 at the ends.
    /// </summary>
    public bool IsTransitioning { get { return this.closingThreshold > 0.0f && this.closingThreshold < 1.0f; } }

    public bool IsVisible { get { return this.closingThreshold == 1.0f; } }

    private const float animationTime = 0.25f;

    /// <summary>
    /// Takes over the toggler's OnClick and starts with the canvas invisible. lastFpsTime -1 makes
    /// the first Update measure a zero time step.
    /// </summary>
    public ButtonFadeController(Button toggler, Canvas canvas, Control rotateArrowControl = null, Action toggleClicked = null, Action<float> slidingCallback = null) {
      this.canvas = canvas;
      this.toggler = toggler;
      this.rotateArrowControl = rotateArrowControl;
      this.toggler.OnClick = this.toogleClicked;
      this.toggleClicked = toggleClicked;
      this.canvas.Visible = false;
      this.slidingCallback = slidingCallback;
      this.lastFpsTime = -1;
    }

    public void LeaveState<T>(State s) where T : State {
      s.SetDeactivatesButtons(true);
      this.Toggle();
      s.Timer.ScheduleAfterSeconds(() => {
        s.SetDeactivatesButtons(false);
        s.OnPreUpdate<T>();
      }, ButtonFadeController.animationTime);
    }

    /// <summary>
    /// Only when fully shown, this requests closing and keeps the canvas drawn for the slide.
    /// Otherwise it changes nothing and returns false.
    /// </summary>
    public bool TryCompleteShow() {
      if (this.IsVisible) {
        this.userOpenState = false;
        this.canvas.Visible = true;
        return true;
      }
      return false;
    }

    public void Toggle () {
      // A pending request is reversed. When at rest, the direction follows the position: threshold
      // 0 gives true (open), any other value gives false (close).
      this.userOpenState = !this.userOpenState ?? this.closingThreshold == 0.0f;
      this.canvas.Visible = true;
      if (this.toggleClicked != null) {
        this.toggleClicked ();
      }
    }

    public void EnterState<T>(State s) where T : State {
      s.SetDeactivatesButtons(true);
      this.Toggle();
      s.Timer.ScheduleAfterSeconds(() => {
        s.SetDeactivatesButtons(false);
        s.AddSingletonNode<T>();
      }, ButtonFadeController.animationTime);
    }

    /// <summary>
    /// Waits out the slide only if a close was actually started; otherwise stateFinished runs
    /// synchronously.
    /// </summary>
    public void EnterStateThen(State s, Action stateFinished) {
      s.SetDeactivatesButtons(true);
      if (this.TryCompleteShow()) {
        // after the menu has closed for some time
        s.Timer.ScheduleAfterSeconds(() => {
          // turn off input blocker
          s.SetDeactivatesButtons(false);
          // Trigger actual change of state
          stateFinished();
        }, ButtonFadeController.animationTime);
      } else {
        // Turn off input blocker
        s.SetDeactivatesButtons(false);
        // Trigger the state finished immediately
        stateFinished ();
      }
    }

    public void Update(bool force) {
      // The time since last update call
      if (this.lastFpsTime < 0.0f) {
        this.lastFpsTime = Globals.AppTime();
      }
      // dtime is seconds since the previous call. E.g. 0.05 s moves closingThreshold by 0.05 /
      // 0.25 = 0.2, so a full slide takes five such frames.
      float dtime = Globals.AppTime() - this.lastFpsTime;
      this.lastFpsTime = Globals.AppTime();

      // Ensure the controls are set up
      if (this.canvas == null || this.toggler == null) {
        return;
      }

      // While opening or fully open, a key press outside both the canvas and the toggler toggles,
      // which closes the menu.
      if (this.userOpenState == true || this.closingThreshold == 1f) {
        if (InputHelper.CanAcceptAnyKey() && !this.canvas.IsMouseOver() && !this.toggler.IsMouseOver()) {
          this.Toggle ();
        }
      }

      if (!this.userOpenState.HasValue && !force)
        return;

      // A forced update only re-reads the end points and reports yBottom; it does not advance the
      // animation.
      if (force == true) {
        this.yScreen = UnityEngine.Screen.height;
        this.yBottom = this.canvas.GetBounds().y;
        if (this.slidingCallback != null)
          this.slidingCallback (this.yBottom);
      } else {
        // update the menu
        this.closingThreshold = UnityEngine.Mathf.Clamp01(this.closingThreshold + dtime / ButtonFadeController.animationTime * (this.userOpenState.Value ? 1 : -1));
      }
      // Reaching either end clears the request. The dtime check stops a zero-length first frame
      // from cancelling a request that has not moved yet.
      if (dtime > 0.0f && this.userOpenState != null && ((this.closingThreshold == 0.0f) || (this.closingThreshold == 1.0f))) {
        this.userOpenState = null;
      }
      // animate
      this.canvas.MoveToY(this.yScreen * (1 - this.closingThreshold) + this.yBottom * this.closingThreshold);
      // Hidden only at exactly 0, so the canvas stays drawn for the whole slide.
      if (this.closingThreshold == 0.0f) {
        this.canvas.Visible = false;

      } else {
        this.canvas.Visible = true;
      }

      if (this.rotateArrowControl != null) {
        this.rotateArrowControl.RotateTo(this.closingThreshold * 180f, true);
      }
    }
    private void toogleClicked (Button button) {
      this.Toggle ();
    }

    // false indicates close menu
    // true indicates open menu
    // null indicates none of the two
    private bool? userOpenState = null;

    private float yScreen;
    private float yBottom;

    private Action<float> slidingCallback;
    private float lastFpsTime;
    private float closingThreshold;
    private Button toggler;
    private Action toggleClicked;
    private Canvas canvas;
    private Control rotateArrowControl;
  }

  public class ActiveStateHolder {
    public State HeldState;
  }

  public class PauseStateHolder {
    public State HeldState;
  }
}
