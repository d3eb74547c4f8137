/*
 * Exposes one serialized ControlNode reference on its GameObject, with no behaviour of its own.
 */
using UnityEngine;

public class ScriptControlProxy : MonoBehaviour {

	public ControlNode ControlNode;
}
