/*
 * On its first Update, empties the root control node and the string table, destroys every other
 * ControlNode object, loads the Init__PRECACHED__ level, and then destroys its own GameObject.
 */
using UnityEngine;
using Core;

public class ScriptRestart : MagicBehaviour {

	public void Update()
	{
		ControlNode.GetRoot().RemoveAllChildren();
		StringTable.Destroy();
		
		foreach (Object obj in FindObjectsOfType(typeof(ControlNode)))
		{
			ControlNode controlNode = (ControlNode) obj;

			if (controlNode != ControlNode.GetRoot())
				DestroyImmediate(controlNode.gameObject);
		}

		DontDestroyOnLoad(this);

		Application.LoadLevel("Init__PRECACHED__");
		Destroy(gameObject);
	}
}
