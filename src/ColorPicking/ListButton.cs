/*
 * Drives a list button's look and click handling by polling the mouse each frame. SetCanvas looks
 * up the state images on the given canvas and shows the Normal state. After that, Update moves
 * CurrentState among Normal, Over, Down and Selected from the mouse position and the left button.
 * Each Show method makes its own image visible, hides the other four and calls Owner.a with the
 * button; a completed click also calls Owner.A through Confirm. The enabled flag and the Disabled
 * state are separate: SetEnabled only decides whether a release confirms, while SetEnabledState
 * switches the visuals. SetCanvas must run before Update or any Show method, because they read
 * RootCanvas.
 */
using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Core;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace ColorPicking
{
    public class ListButton
    {
        public Dictionary<string, string> Attributes;

        protected Canvas RootCanvas;

        /// <summary>
        /// Set once by the constructor; it is called on every state change and on Confirm.
        /// </summary>
        protected iH Owner;

        protected Image DisabledImage;

        protected Image DownImage;

        protected Image NormalImage;

        protected Image OverImage;

        protected Image SelectedImage;

        protected ListButton.ButtonState CurrentState;

        /// <summary>
        /// Decides only whether releasing the mouse over a Down button selects and confirms it. It
        /// does not depend on the Disabled state, which is what IsInteractive reports.
        /// </summary>
        private bool enabled;

        public ListButton(iH owner)
        {
            this.Owner = owner;
        }

        public virtual bool IsEnabled()
        {
            return this.enabled;
        }

        public virtual void SetEnabled(bool value)
        {
            this.enabled = value;
        }

        public ListButton.ButtonState GetState()
        {
            return this.CurrentState;
        }

        public Canvas GetCanvas()
        {
            return this.RootCanvas;
        }

        public bool IsInteractive()
        {
            return this.CurrentState != ListButton.ButtonState.Disabled;
        }

        /// <summary>
        /// Changes only the visuals: true shows Normal and false shows Disabled. The flag read by
        /// IsEnabled is left as it was.
        /// </summary>
        public void SetEnabledState(bool value)
        {
            if (value)
            {
                this.ShowNormal();
            }
            else
            {
                this.ShowDisabled();
            }
        }

        public virtual void Confirm()
        {
            this.Owner.A(this);
        }

        /// <summary>
        /// Unlike the other Show methods, this runs even when its image is missing. The state still
        /// becomes Disabled, and with no DisabledImage the whole canvas is switched off, which the
        /// other Show methods undo.
        /// </summary>
        public virtual void ShowDisabled()
        {
            this.CurrentState = ListButton.ButtonState.Disabled;
            this.Owner.a(this);
            this.SetImageActive(this.DisabledImage, true);
            if (this.DisabledImage == null)
            {
                this.RootCanvas.SetEnabled(false);
            }
            this.SetImageActive(this.OverImage, false);
            this.SetImageActive(this.DownImage, false);
            this.SetImageActive(this.SelectedImage, false);
            this.SetImageActive(this.NormalImage, false);
        }

        protected virtual void ShowDown()
        {
            // Every Show method except ShowDisabled returns before touching the state when its own
            // image is absent, so the button keeps its previous state. For example, with no
            // OverImage, hovering leaves a Normal button Normal.
            if (this.DownImage == null)
            {
                return;
            }
            this.CurrentState = ListButton.ButtonState.Down;
            this.Owner.a(this);
            this.SetImageActive(this.DownImage, true);
            this.SetImageActive(this.OverImage, false);
            this.SetImageActive(this.NormalImage, false);
            this.SetImageActive(this.SelectedImage, false);
            this.SetImageActive(this.DisabledImage, false);
            // With no disabled image, disabling turns off the whole canvas, so every other state
            // has to turn it back on.
            if (this.DisabledImage == null)
            {
                this.RootCanvas.SetEnabled(true);
            }
        }

        public virtual void ShowNormal()
        {
            if (this.NormalImage == null)
            {
                return;
            }
            this.CurrentState = ListButton.ButtonState.Normal;
            this.Owner.a(this);
            this.SetImageActive(this.NormalImage, true);
            this.SetImageActive(this.OverImage, false);
            this.SetImageActive(this.DownImage, false);
            this.SetImageActive(this.SelectedImage, false);
            this.SetImageActive(this.DisabledImage, false);
            if (this.DisabledImage == null)
            {
                this.RootCanvas.SetEnabled(true);
            }
        }

        protected virtual void ShowOver()
        {
            if (this.OverImage == null)
            {
                return;
            }
            this.CurrentState = ListButton.ButtonState.Over;
            this.Owner.a(this);
            this.SetImageActive(this.OverImage, true);
            this.SetImageActive(this.NormalImage, false);
            this.SetImageActive(this.DownImage, false);
            this.SetImageActive(this.SelectedImage, false);
            this.SetImageActive(this.DisabledImage, false);
            if (this.DisabledImage == null)
            {
                this.RootCanvas.SetEnabled(true);
            }
        }

        public virtual void ShowSelected()
        {
            if (this.SelectedImage == null)
            {
                return;
            }
            this.CurrentState = ListButton.ButtonState.Selected;
            this.Owner.a(this);
            this.SetImageActive(this.SelectedImage, true);
            this.SetImageActive(this.NormalImage, false);
            this.SetImageActive(this.OverImage, false);
            this.SetImageActive(this.DownImage, false);
            this.SetImageActive(this.DisabledImage, false);
            if (this.DisabledImage == null)
            {
                this.RootCanvas.SetEnabled(true);
            }
        }

        /// <summary>
        /// Reached only through SetCanvas. It sets the enabled flag to true, so binding a new
        /// canvas re-enables a button that was turned off with SetEnabled(false). Only missing
        /// Normal or Down images are reported; the other three images are optional.
        /// </summary>
        protected void FindImages()
        {
            this.SetEnabled(true);
            this.NormalImage = this.GetCanvas().GetControlById<Image>("ImageNormal");
            this.OverImage = this.GetCanvas().GetControlById<Image>("ImageOver");
            this.DownImage = this.GetCanvas().GetControlById<Image>("ImageDown");
            this.SelectedImage = this.GetCanvas().GetControlById<Image>("ImageSelected");
            this.DisabledImage = this.GetCanvas().GetControlById<Image>("ImageDisabled");
            if (this.NormalImage == null || this.DownImage == null)
            {
                Globals.ReportError("ListButton: a state image is missing", null);
            }
            // If NormalImage was not found, ShowNormal returns early and CurrentState keeps its
            // previous value, which on a new button is the enum default Normal.
            this.ShowNormal();
        }

        public void SetCanvas(Canvas canvas)
        {
            this.RootCanvas = canvas;
            this.FindImages();
        }

        /// <summary>
        /// Accepts null, so the Show methods can hide images that were never found without checking
        /// first.
        /// </summary>
        protected void SetImageActive(Image image, bool active = true)
        {
            if (image != null)
            {
                image.Visible = active;
            }
        }

        public virtual void Update()
        {
            if (this.GetCanvas() == null || !this.GetCanvas().Visible)
            {
                return;
            }
            // Disabled and Selected are sticky. Update never leaves them, so only an outside call
            // such as SetEnabledState or ShowNormal changes them.
            if (this.CurrentState == ListButton.ButtonState.Disabled)
            {
                return;
            }
            if (this.CurrentState == ListButton.ButtonState.Selected)
            {
                return;
            }
            Vector2 mousePosition = Control.GetMousePosition() + this.GetCanvas().Pivot;
            if (this.GetCanvas().GetBounds().Contains(mousePosition))
            {
                // A release over the button while it is Down completes a click: the state becomes
                // Selected before Confirm runs. If the button is not enabled, the release falls
                // through to the Over handling below instead.
                if (this.CurrentState == ListButton.ButtonState.Down && Input.GetMouseButtonUp(0))
                {
                    if (this.IsEnabled())
                    {
                        this.ShowSelected();
                        this.Confirm();
                        return;
                    }
                }
                else if (this.CurrentState == ListButton.ButtonState.Down)
                {
                    // While the button is held down inside the bounds nothing changes. Down lasts
                    // until the button is released or the mouse leaves.
                    return;
                }
                // Hover is shown first, and a press in the same frame then moves on to Down. A
                // press only counts while the mouse is inside the bounds.
                this.ShowOver();
                if (Input.GetMouseButtonDown(0))
                {
                    this.ShowDown();
                    return;
                }
            }
            else
            {
                // Leaving the bounds resets Over or Down to Normal, so dragging off a pressed
                // button cancels the click.
                this.ShowNormal();
            }
        }

        public enum ButtonState
        {
            Normal,
            Over,
            Down,
            Selected,
            Disabled
        }
    }
}
