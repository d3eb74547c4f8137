/*
 * Shows queued notifications one at a time in a dialog. The dialog slides from a hidden position,
 * one dialog height below y 0, to its laid-out position, stays for four seconds and slides back.
 * Once it is hidden again, the next queued popup is shown; when the queue is empty, the state
 * removes itself. The dialog layout is loaded the first time it is needed and reloaded after the
 * screen size changes.
 */
using Core;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StateNotificationPopup : State
{
	public class PopupData
	{
		public string Description;

		public string IconPath;

		public string StageName;
	}

	private Queue<PopupData> mQueue = new Queue<PopupData>();

	private float mLastTime = -1f;

	private bool mMoving = false;

	private Vector2 mCurrentPos;

	private Vector2 mMoveDelta;

	public const int ACHIEVEMENT_TOURNAMENT_ATTENDED = 39;

	private const float MoveDuration = 0.3f;

	private const int DisplayDuration = 4;

	private const int MaxQueuedPopups = 5;

	private Vector2 mShownPos;

	private Vector2 mHiddenPos;

	private float mDisplayTimer = 0f;

	private Vector2 mTargetPos;

	private float mShownY;

	private Vector2 mScreenSize;

	private bool mScreenChanged = false;

	public Canvas CanvasContent;

	public Canvas CanvasDialog;

	public Image ImageIcon;

	public Text TextDesc;

	public Label LabelStage;

	public override void OnActivate()
	{
		base.OnActivate();
		mScreenSize = new Vector2((float)ScreenManager.Width, (float)ScreenManager.Height);
		if (!TryShowNext())
		{
			RemoveSelf();
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		// A time at or below 0 marks a fresh start, so the first frame after a show has a delta of
		// 0.
		if (mLastTime <= 0f)
		{
			mLastTime = Globals.AppTime();
		}
		float num = Globals.AppTime() - mLastTime;
		mLastTime = Globals.AppTime();
		if (mMoving)
		{
			// Each axis moves by delta/0.3 of the whole offset, so a full move takes 0.3 s. The
			// result is clamped between the current and target positions, so it lands exactly on
			// the target and the equality check below succeeds.
			float x = mCurrentPos.x + num / MoveDuration * mMoveDelta.x;
			float num2 = mCurrentPos.y + num / MoveDuration * mMoveDelta.y;
			// val and num3 are the smaller and larger of the current and target y; val2 and num4
			// do the same for x.
			float val = (!(mCurrentPos.y < mTargetPos.y)) ? mTargetPos.y : mCurrentPos.y;
			float num3 = ((val != mCurrentPos.y) ? mCurrentPos.y : mTargetPos.y);
			float val2 = ((!(mCurrentPos.x < mTargetPos.x)) ? mTargetPos.x : mCurrentPos.x);
			float num4 = ((val2 != mCurrentPos.x) ? mCurrentPos.x : mTargetPos.x);
			num2 = Mathf.Clamp(num2, val, num3);
			x = Mathf.Clamp(x, val2, num4);
			CanvasDialog.MoveToX(x);
			CanvasDialog.MoveToY(num2);
			mCurrentPos.x = x;
			mCurrentPos.y = num2;
			if (mCurrentPos == mTargetPos)
			{
				OnMoveFinished(mCurrentPos);
			}
		}
		// The timer starts in TryShowNext and keeps counting while the dialog slides in. Setting
		// it to -1 makes the hide fire only once.
		if (mDisplayTimer > 0f)
		{
			mDisplayTimer -= num;
			if (mDisplayTimer <= 0f)
			{
				mDisplayTimer = -1f;
				MoveDialogTo(mHiddenPos);
			}
		}
	}

	public void ClearQueue()
	{
		mQueue.Clear();
	}

	public bool ShowPopup(string description, string iconPath)
	{
		// The cap of five applies only here; calls made straight to EnqueuePopup are not limited.
		if (mQueue.Count >= MaxQueuedPopups)
		{
			return false;
		}
		PopupData popupData = new PopupData();
		popupData.Description = description;
		popupData.IconPath = iconPath;
		EnqueuePopup(popupData);
		return true;
	}

	public void EnqueuePopup(PopupData popup)
	{
		if (popup != null)
		{
			mQueue.Enqueue(popup);
			// When the state is not active, it adds itself to the root. When it is active, the new
			// entry waits until OnMoveFinished dequeues it after the current popup hides.
			if (!IsActive())
			{
				ControlNode.GetRoot().AddChild(this);
			}
		}
	}

	private void MoveDialogTo(Vector2 target)
	{
		// The move starts from the dialog's current bounds, so it can begin from wherever the
		// dialog is.
		mCurrentPos = new Vector2(CanvasDialog.GetBounds().x, CanvasDialog.GetBounds().y);
		mTargetPos = target;
		mMoveDelta = mTargetPos - mCurrentPos;
		mMoving = true;
	}

	public void RecreateDialog()
	{
		mScreenSize = new Vector2((float)ScreenManager.Width, (float)ScreenManager.Height);
		mScreenChanged = false;
		SetRootControl((GuiLayout)GuiReader.LoadGuiSource(this, "StateNotificationPopup", (List<string>)null));
		RootControl.InvokeLayout();
		mShownY = CanvasDialog.GetBounds().y;
		// The hidden position keeps the dialog's x and sets y to minus its height.
		mHiddenPos = new Vector2(CanvasDialog.GetBounds().x, 0f - CanvasDialog.GetBounds().height);
		Globals.TraceCategoryMessage(LogCat.GUI, "(Re)creating Notification Dialog!", null);
	}

	private bool TryShowNext()
	{
		if (mQueue.Count == 0)
		{
			return false;
		}
		// Resets the clock and the four-second display timer for the popup being shown.
		mLastTime = -1f;
		mDisplayTimer = 4f;
		PopupData popupData = mQueue.Dequeue();
		if (popupData != null)
		{
			// A screen-size change stays latched until RecreateDialog clears it.
			if (!mScreenChanged && (mScreenSize.x != (float)ScreenManager.Width || mScreenSize.y != (float)ScreenManager.Height))
			{
				mScreenChanged = true;
			}
			if (RootControl == null || mScreenChanged)
			{
				RecreateDialog();
			}
			float y = mShownY;
			mShownPos = new Vector2(CanvasDialog.GetBounds().x, y);
			if (!string.IsNullOrEmpty(popupData.IconPath))
			{
				Texture2D image = AssetBundleManager.LoadBundledAsset(this, popupData.IconPath, true) as Texture2D;
				ImageIcon.SetTexture(image);
			}
			TextDesc.SetText(popupData.Description);
			LabelStage.SetText(popupData.StageName);
			LabelStage.Visible = !string.IsNullOrEmpty(popupData.StageName);
			CanvasDialog.Relayout();
			// Snaps the dialog to its hidden position before it slides in.
			CanvasDialog.MoveToX(mHiddenPos.x);
			CanvasDialog.MoveToY(mHiddenPos.y);
			MoveDialogTo(mShownPos);
		}
		else
		{
			Globals.WarnCategoryMessage(LogCat.DEFAULT, "StateNotificationPopup: Notification is null", null);
			RemoveSelf();
			return false;
		}
		return true;
	}

	private void OnMoveFinished(Vector2 position)
	{
		mMoving = false;
		// Only the end of a hide move shows the next popup; reaching the shown position just stops
		// the movement while the timer runs.
		if (position == mHiddenPos && !TryShowNext())
		{
			RemoveSelf();
		}
	}
}
