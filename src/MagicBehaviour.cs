/*
 * A base MonoBehaviour that initializes cached settings when Awake finds none and reports its
 * creation, enabling, disabling and destruction to RootNode. Subclasses that override these
 * methods must call the base versions to keep those notifications.
 */
using Core;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public abstract class MagicBehaviour : MonoBehaviour {
	public virtual void Awake() {
		if (Globals.GetDialogSettings() == null) Globals.InitCachedSettings();
		RootNode.NotifyObjectAdded(this);
	}

	public virtual void OnApplicationQuit() { }

	public virtual void OnDestroy() {
		RootNode.NotifyObjectRemoved(this);
	}

	public virtual void OnDisable() {
		RootNode.NotifyObjectDisabled(this);
		AssetBundleManager.NotifyObjectAdded(this);
	}

	public virtual void OnEnable() {
		RootNode.NotifyObjectEnabled(this);
	}

	public virtual void Start() { }
}
