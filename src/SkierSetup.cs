/*
 * Holds inspector references to a skier's transforms, renderers, shadow blob material and snow
 * particle emitters; FeatureMapModulator reads CamTargetRoot and both emitter arrays.
 */
using UnityEngine;

[ AddComponentMenu( "Skier/Skier Setup" )]
[ObfuscatorSkipMonoBehaviour]
public class SkierSetup : MonoBehaviour
{
	public Transform CamTargetRoot;
	public Transform LeftFoot;
	public Transform MeshesRoot;
	public Transform[] Models;
	public Renderer[] RenderersToDisableForFirstPersonMode;
	public Transform RightFoot;
	public Material ShadowBlobMaterial;
	public GameObject ShadowBlobMaterialSwitcher;
	public Transform SkierAnimationRoot;
	public Transform SkierRig;
	public ParticleEmitter[] SkierSnowParticles;
	public ParticleEmitter[] SkierLargeSnowParticles;
}
