/*
 * Fades a ghost object as it nears a target: beyond MaxDistance it is opaque with alpha 1, within
 * MinDistance transparent with alpha 0, and in between transparent with alpha rising linearly.
 * Each frame the chosen mode and alpha go to every MaterialSwitcher on the object.
 */
using UnityEngine;

[RequireComponent( typeof( MaterialSwitcher ) )]
[ObfuscatorSkipMonoBehaviour]
public class GhostAlphaBlender : MonoBehaviour
{
	public float Alpha
	{
		get;
		private set;
	}

	public float MaxDistance = 10;
	public float MinDistance = 3;
	public Transform MyTransform;
	public Transform Target;
	private MaterialSwitcher[] _switchers;

	public void Reset()
	{
		Alpha = 1;
		this._SetMaterial( MaterialSwitcher.EMaterial.OPAQUE );
	}

	public void Start()
	{
		if ( MyTransform == null )
		{
			MyTransform = transform;
		}

		// Reset and Update rely on this array, so Start has to run before them.
		_switchers = gameObject.GetComponents<MaterialSwitcher>();
	}

	public void Update()
	{
		if ( Target == null )
		{
			return;	// player is safe from beyond the grave
		}

		if ( _switchers.Length == 0 )
		{
			return; // there's nothing we can do
		}

		float distance = Vector3.Distance( MyTransform.position, Target.position );

		// set the initial state
		Alpha = 0;
		MaterialSwitcher.EMaterial material = MaterialSwitcher.EMaterial.TRANSPARENT;

		if ( distance > MaxDistance )
		{
			Alpha = 1;
			material = MaterialSwitcher.EMaterial.OPAQUE;
		}
		else if ( distance > MinDistance )
		{
			// Example: with Min 3 and Max 10, a distance of 6.5 gives (6.5 − 3) / 7 = 0.5.
			Alpha = ( distance - MinDistance ) / ( MaxDistance - MinDistance ); 
		}

		this._SetMaterial( material );
	}

	private void _SetMaterial( MaterialSwitcher.EMaterial material )
	{
		foreach ( MaterialSwitcher switcher in _switchers )
		{
			MaterialSwitcher.EMaterial mat = material;

			// Below shader level 20, switchers with more than two materials use the legacy
			// transparent mode instead.
			if ( SystemInfo.graphicsShaderLevel < 20 && switcher.Materials.Length > 2)
			{
				mat = MaterialSwitcher.EMaterial.TRANSPARENT_LEGACY;
			}

			switcher.SetMaterialMode( mat, Alpha != 0 );

			// A non-zero mode value doubles as the index of the material whose _Color or
			// _DiffuseColor alpha receives Alpha.
			if ( (int)mat != 0 )
			{
				int matIndex = (int)mat;

				if ( switcher.Materials[ matIndex ].HasProperty( "_Color" ) )
				{
					Color col = switcher.Materials[ matIndex ].color;
					switcher.Materials[ matIndex ].color = new Color( col.r, col.g, col.b, Alpha );
				}
				else if ( switcher.Materials[ matIndex ].HasProperty( "_DiffuseColor" ) )
				{
					Color col = switcher.Materials[ matIndex ].GetColor( "_DiffuseColor" );
					switcher.Materials[ matIndex ].SetColor( "_DiffuseColor", new Color( col.r, col.g, col.b, Alpha ) );
				}
			}
		}
	}
}
