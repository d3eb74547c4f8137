/*
 * Replaces a legacy particle emitter's live particles with one combined mesh. Whenever no crowd is
 * built, it snapshots the particles and picks a random template mesh for each of up to one quad
 * per particle. With AlignToView off, it merges these quads into this object's MeshFilter, then
 * switches the emitter off. Quad corners travel in uv2 while every vertex position is zero, so the
 * merged geometry holds only particle positions. tileTexture steps the shared material's texture
 * offsets through an atlas over time. clean, Reset and OnDestroy tear the mesh down, re-enable the
 * emitter and restore the offsets saved in Awake.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
[ObfuscatorSkipMonoBehaviour, RequireComponent(typeof(MeshFilter))]
public class ScriptParticleInstancer : MonoBehaviour
{
	public GameObject[] InstanceGeometry;
	public ParticleEmitter ParticeSystemEmitter;
	public bool AlignToView = true;
	public float ScaleFactor = 1f;
	public int TilingX;
	public int TilingY;
	public int TilingYMax;
	public float TilingSize = 1.7f;
	public float TilingTime = 1f;
	public Color[] Colors;
	private float TilingTimeCounter;
	private CombineInstance[] crowd;
	private Vector2 mainOffset;
	private Material mm;
	private Vector2 maskOffset;
	private float oldTilingSize;
	private int tileX;
	private int tileY;
	public void Awake()
	{
		if (this.AlignToView && this.TilingX > 0 && this.TilingY > 0)
		{
			Globals.WarnMessage("CPU Crowd and tiling animation is activated. Switching to using GPU.", null);
			this.AlignToView = false;
		}
		if (this.AlignToView)
		{
			Globals.WarnMessage("Encountered runtime CPU alignment of particles.", null);
		}
		// The shared material is edited at runtime, so its starting offsets are kept: maskOffset
		// holds the _MainTex offset and mainOffset the _MaskTex one, and OnDestroy restores both
		// to the same slots.
		Renderer component = base.gameObject.GetComponent<Renderer>();
		if (component != null)
		{
			this.mm = component.sharedMaterial;
			if (this.mm != null)
			{
				this.maskOffset = this.mm.GetTextureOffset("_MainTex");
				if (this.mm.HasProperty("_MaskTex"))
				{
					this.mainOffset = this.mm.GetTextureOffset("_MaskTex");
				}
			}
		}
		this.TilingTimeCounter = this.TilingTime;
		this.oldTilingSize = this.TilingSize;
	}
	public void LateUpdate()
	{
		if (this.ParticeSystemEmitter.particleCount == 0)
		{
			return;
		}
		// Changing TilingSize at runtime discards the built quads so the block below rebuilds them
		// at the new size.
		if (this.oldTilingSize != this.TilingSize)
		{
			this.clean();
			this.oldTilingSize = this.TilingSize;
		}
		if (this.crowd == null)
		{
			Particle[] particles = this.ParticeSystemEmitter.particles;
			// Seeding with 0 makes every rebuild pick the same templates, colors and tiles.
			UnityEngine.Random.seed = 0;
			// ScaleFactor can only thin the crowd: 100 particles with 0.5 give 50 quads, while 2
			// still gives 100.
			int num = Mathf.Min(particles.Length, (int)((float)particles.Length * this.ScaleFactor));
			this.crowd = new CombineInstance[num];
			Vector3[] vertices = new Vector3[]
			{
				Vector3.zero,
				Vector3.zero,
				Vector3.zero,
				Vector3.zero
			};
			int[] triangles = new int[]
			{
				0,
				2,
				1,
				0,
				3,
				2
			};
			for (int i = 0; i < num; i++)
			{
				int num2 = UnityEngine.Random.Range(0, this.InstanceGeometry.Length);
				if (num2 == this.InstanceGeometry.Length)
				{
					num2--;
				}
				if (!this.AlignToView)
				{
					GameObject gameObject = this.InstanceGeometry[num2];
					Mesh sharedMesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
					Vector2[] array = sharedMesh.uv;
					Vector3[] array2 = sharedMesh.vertices;
					Color[] colors = null;
					if (this.TilingX > 0 && this.TilingY > 0)
					{
						// With both tiling counts set, randomTiledColorizePlane scales the corners
						// with jitter and may pick colors and an atlas column; with both at zero,
						// the corners are simply scaled by TilingSize.
						this.randomTiledColorizePlane(ref array, ref array2, out colors);
					}
					else if (this.TilingX == 0 && this.TilingY == 0)
					{
						sharedMesh.vertices.CopyTo(array2, 0);
						for (int j = 0; j < array2.Length; j++)
						{
							array2[j].x = array2[j].x * this.TilingSize;
							array2[j].y = array2[j].y * this.TilingSize;
						}
					}
					// UVs and uv2 are read in corner order 0, 1, 3, 2, so each template needs at
					// least four UVs and vertices.
					this.crowd[i].mesh = new Mesh
					{
						vertices = vertices,
						uv = new Vector2[]
						{
							array[0],
							array[1],
							array[3],
							array[2]
						},
						uv2 = new Vector2[]
						{
							new Vector2(array2[0].x, array2[0].y),
							new Vector2(array2[1].x, array2[1].y),
							new Vector2(array2[3].x, array2[3].y),
							new Vector2(array2[2].x, array2[2].y)
						},
						colors = colors,
						triangles = triangles
					};
				}
				else
				{
					this.crowd[i].mesh = (Mesh)UnityEngine.Object.Instantiate(this.InstanceGeometry[num2].GetComponent<MeshFilter>().sharedMesh);
				}
			}
			if (!this.AlignToView)
			{
				for (int k = 0; k < this.crowd.Length; k++)
				{
					// Quad k is placed at particle k's position, with no rotation or scale.
					this.crowd[k].transform = Matrix4x4.TRS(particles[k].position, Quaternion.identity, new Vector3(1f, 1f, 1f));
				}
				base.GetComponent<MeshFilter>().mesh.CombineMeshes(this.crowd);
			}
			// Turning the emitter off lets the combined mesh stand in for the particles until
			// Reset turns it back on.
			this.ParticeSystemEmitter.emit = false;
			this.ParticeSystemEmitter.enabled = false;
		}
		if (Camera.main != null && this.AlignToView)
		{
			return;
		}
		if (Camera.main != null)
		{
			this.tileTexture();
			Shader.SetGlobalVector("_CamUp", Vector3.up);
		}
	}
	public void OnDestroy()
	{
		this.Reset();
		if (this.mm != null)
		{
			this.mm.SetTextureOffset("_MainTex", this.maskOffset);
			if (this.mm.HasProperty("_MaskTex"))
			{
				this.mm.SetTextureOffset("_MaskTex", this.mainOffset);
			}
		}
	}
	public void Reset()
	{
		this.ParticeSystemEmitter.emit = true;
		this.ParticeSystemEmitter.enabled = true;
		this.clean();
		UnityEngine.Object.Destroy(base.GetComponent<MeshFilter>().mesh);
		base.GetComponent<MeshFilter>().mesh = null;
	}
	private void tileTexture()
	{
		if (this.TilingX == 0 || this.TilingY == 0 || this.mm == null)
		{
			return;
		}
		if (this.TilingTimeCounter > 0f)
		{
			this.TilingTimeCounter -= Time.deltaTime;
			return;
		}
		this.TilingTimeCounter = this.TilingTime;
		// With TilingX 4, TilingY 2 and TilingYMax 2, X steps through 0, 0.25, 0.5 and 0.75. The
		// row then advances and Y becomes 1 - 1/4 = 0.75, before wrapping back to row 0.
		Vector2 offset = new Vector2((float)this.tileX / (float)this.TilingX, 1f - 1f / (float)(this.TilingYMax * this.TilingY) * (float)this.tileY);
		this.mm.SetTextureOffset("_MainTex", offset);
		this.mm.SetTextureOffset("_MaskTex", offset);
		this.tileX++;
		if (this.tileX >= this.TilingX)
		{
			this.tileX = 0;
			this.tileY++;
			this.tileY = ((this.tileY < this.TilingY) ? this.tileY : 0);
		}
	}
	private void clean()
	{
		if (this.crowd != null)
		{
			for (int i = 0; i < this.crowd.Length; i++)
			{
				UnityEngine.Object.Destroy(this.crowd[i].mesh);
				this.crowd[i].mesh = null;
			}
			this.crowd = null;
		}
	}
	private void randomTiledColorizePlane(ref Vector2[] uv, ref Vector3[] vert, out Color[] col)
	{
		col = null;
		// Corners 0 and 1 share a random color. With a 10 percent chance, corners 2 and 3 draw a
		// new one, giving a blend across the quad.
		if (this.Colors.Length > 0)
		{
			int num = UnityEngine.Random.Range(0, this.Colors.Length);
			col = new Color[4];
			col[0] = this.Colors[num];
			col[1] = this.Colors[num];
			if (UnityEngine.Random.value > 0.9f)
			{
				num = UnityEngine.Random.Range(0, this.Colors.Length);
			}
			col[2] = this.Colors[num];
			col[3] = this.Colors[num];
		}
		// X and Y are scaled independently within TilingSize plus or minus 0.1, so the default 1.7
		// gives 1.6 to 1.8.
		float num2 = this.TilingSize + UnityEngine.Random.value * 0.2f - 0.1f;
		float num3 = this.TilingSize + UnityEngine.Random.value * 0.2f - 0.1f;
		vert = new Vector3[]
		{
			new Vector3(vert[0].x * num2, vert[0].y * num3, vert[0].z),
			new Vector3(vert[1].x * num2, vert[1].y * num3, vert[1].z),
			new Vector3(vert[2].x * num2, vert[2].y * num3, vert[2].z),
			new Vector3(vert[3].x * num2, vert[3].y * num3, vert[3].z)
		};
		// Only a single-row atlas gets a random column: with TilingX 4, column 2 shifts U by 0.5.
		if (this.TilingY != 1)
		{
			return;
		}
		int num4 = UnityEngine.Random.Range(0, this.TilingX);
		float x = uv[0].x + (float)num4 / (float)this.TilingX;
		float x2 = uv[1].x + (float)num4 / (float)this.TilingX;
		float y = uv[0].y;
		float y2 = uv[2].y;
		uv = new Vector2[]
		{
			new Vector2(x, y),
			new Vector2(x2, y),
			new Vector2(x, y2),
			new Vector2(x2, y2)
		};
	}
}
