/*
 * Lights a skier from a feature map texture: each frame it projects the player's position through
 * the feature map camera, samples the map there, and turns the sample into an intensity and a
 * tint. The tint drives _Intensity, _Specular, _DiffuseColor and _Ambient on each
 * MaterialSwitcher's active material and recolors the skier's snow particles. Start must run
 * first, since it finds the camera and map, captures the base specular value and gathers the
 * particle animators that Update rewrites.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;

[ObfuscatorSkipMonoBehaviour]
public class FeatureMapModulator : MonoBehaviour
{
	public Camera FeatureCam;

	public FeatureMapTexture FeatureMap;

	public float Intensity
	{
		get;
		private set;
	}

	public Color IntensityRgb
	{
		get;
		private set;
	}

	public SkierSetup SkierSetupScript;

	private MaterialSwitcher[] _switchers;

	private List<ParticleAnimator> _smallSnowParticles;

	private List<ParticleAnimator> _largeSnowParticles;

	private float _materialSpecular;

	private Transform _playerTransform;

	private float _smallBaseParticleAlpha;

	private float _largeBaseParticleAlpha;

	private bool _useFeatureMaps = true;

	private Color[] _smallParticleColorAnimations = new Color[ 5 ];

	private Color[] _largeParticleColorAnimations = new Color[ 5 ];

	public void Start()
	{
		Intensity = 1;
		IntensityRgb = Color.white;

		// A scene object named CameraFeatureMap overrides the camera and map set in the inspector;
		// without it Update does nothing unless both were assigned.
		GameObject featuremapCamGameObject = GameObject.Find( "CameraFeatureMap" );
		if ( featuremapCamGameObject )
		{
			FeatureCam = featuremapCamGameObject.GetComponent<Camera>();
			FeatureMap = featuremapCamGameObject.GetComponent<FeatureMapTexture>();
		}

		// Falls back to this object's transform when there is no setup script or camera target.
		_playerTransform = SkierSetupScript != null && SkierSetupScript.CamTargetRoot != null ? SkierSetupScript.CamTargetRoot : transform;

		_smallSnowParticles = new List<ParticleAnimator>();
		_largeSnowParticles = new List<ParticleAnimator>();

		if ( SkierSetupScript != null )
		{
			if ( SkierSetupScript.SkierSnowParticles.Length > 0 )
			{
				foreach ( var sp in SkierSetupScript.SkierSnowParticles )
				{
					var anim = sp.gameObject.GetComponent<ParticleAnimator>();

					Globals.Assert( anim != null );

					if ( anim != null )
					{
						// Only the last animator's colors are kept, and their alpha values are
						// reused by index for every animator in the list.
						_smallParticleColorAnimations = anim.colorAnimation;
						_smallSnowParticles.Add( anim );
					}
				}
			}

			if ( SkierSetupScript.SkierLargeSnowParticles.Length > 0 )
			{
				foreach ( var sp in SkierSetupScript.SkierLargeSnowParticles )
				{
					var anim = sp.gameObject.GetComponent<ParticleAnimator>();

					Globals.Assert( anim != null );

					if ( anim != null )
					{
						_largeParticleColorAnimations = anim.colorAnimation;
						_largeSnowParticles.Add( anim );

						Color[] arr = anim.colorAnimation;
						for ( int i = 0; i < arr.Length; i++ )
						{
							// Large particles start at three quarters of their alpha; Update keeps
							// applying the same factor.
							arr[ i ].a = _largeParticleColorAnimations[ i ].a * 0.75f;
						}

						anim.colorAnimation = arr;
					}
				}
			}
		}

		_switchers = GetComponents<MaterialSwitcher>();
		if ( _switchers != null )
		{
			foreach ( MaterialSwitcher switcher in _switchers )
			{
				Material mat = switcher.GetActiveMaterial();
				if ( mat.HasProperty( "_Specular" ) )
				{
					// One base specular is shared: the last switcher whose active material has
					// _Specular sets it, and Update scales it for all of them.
					_materialSpecular = mat.GetFloat( "_Specular" );
				}
			}
		}
	}

	public void SetAmbientEnabled( bool val )
	{
		_useFeatureMaps = val;
	}

	public void Update()
	{
		if ( FeatureCam == null || FeatureMap == null || FeatureMap.FeatureMap == null)
		{
			return;
		}

		// A square aspect makes horizontal and vertical world distances map equally onto viewport
		// coordinates.
		FeatureCam.aspect = 1;
		Texture2D texture = FeatureMap.FeatureMap;

		Vector3 viewport = FeatureCam.WorldToViewportPoint( _playerTransform.position );

		Color c = Color.white;

		// With feature maps disabled the sample stays white, so intensity is 1 and _Ambient is
		// left alone.
		if ( _useFeatureMaps )
		{
			c = texture.GetPixelBilinear( viewport.x, viewport.y );
			c = Color.Lerp( c, FeatureMap.BlendColor, FeatureMap.BlendFactor );
		}

		// An Alpha8 map carries intensity only in alpha; other formats use the color and its
		// grayscale.
		if ( texture.format == TextureFormat.Alpha8 )
		{
			Intensity = c.a;
			IntensityRgb = new Color( Intensity, Intensity, Intensity );
		}
		else
		{
			IntensityRgb = c;
			Intensity = IntensityRgb.grayscale;
		}

		if ( _switchers != null )
		{
			foreach ( var switcher in _switchers )
			{
				Material mat = switcher.GetActiveMaterial();
				if ( mat.HasProperty( "_Intensity" ) )
				{
					mat.SetFloat( "_Intensity", Intensity );
				}

				if ( mat.HasProperty( "_Specular" ) )
				{
					// Example: a base specular of 0.8 at intensity 0.5 is set to 0.4.
					mat.SetFloat( "_Specular", Intensity * _materialSpecular );
				}

				if ( mat.HasProperty( "_DiffuseColor" ) )
				{
					Color curCol = mat.GetColor( "_DiffuseColor" );
					curCol = new Color( IntensityRgb.r, IntensityRgb.g, IntensityRgb.b, curCol.a );
					mat.SetColor( "_DiffuseColor", curCol );
				}

				if ( _useFeatureMaps && FeatureMap.UseAmbient && mat.HasProperty( "_Ambient" ) )
				{
					mat.SetColor( "_Ambient", FeatureMap.Ambient );
				}
			}
		}

		if ( SkierSetupScript != null )
		{
			// Particles get 0.1 added to each channel when BlendFactor is 0, tapering to nothing
			// at BlendFactor 1.
			Color insyncColor = IntensityRgb;

			insyncColor.r += 0.1f * ( 1f - FeatureMap.BlendFactor );
			insyncColor.g += 0.1f * ( 1f - FeatureMap.BlendFactor );
			insyncColor.b += 0.1f * ( 1f - FeatureMap.BlendFactor );

			foreach ( ParticleAnimator anim in _smallSnowParticles )
			{
				var colors = anim.colorAnimation;
				// The stored alpha arrays are read by the same index, so each animator needs no
				// more color entries than the stored array holds.
				for ( int i = 0; i < colors.Length; i++ )
				{
					colors[ i ].r = insyncColor.r;
					colors[ i ].g = insyncColor.g;
					colors[ i ].b = insyncColor.b;
					colors[ i ].a = _smallParticleColorAnimations[ i ].a;
				}

				anim.colorAnimation = colors;
			}

			foreach ( ParticleAnimator anim in _largeSnowParticles )
			{
				var colors = anim.colorAnimation;
				for ( int i = 0; i < colors.Length; i++ )
				{
					colors[ i ].r = insyncColor.r;
					colors[ i ].g = insyncColor.g;
					colors[ i ].b = insyncColor.b;
					colors[ i ].a = _largeParticleColorAnimations[ i ].a * 0.75f;
				}

				anim.colorAnimation = colors;
			}
		}
	}
}
