using System.Collections.Generic;
using System.IO;
using Core;
using D;
using Physics;
using ProtoBuf;
using SpatialGrid;
using UnityEngine;

namespace Skiing
{
	/// <summary>
	/// The track in the physics world: its terrain (Physic/track/PhysicTerrain.bytes, a TriangleGrid) as the ground
	/// and the scene's collision objects ("trackColl", "obstacleColl") as obstacles, switched on only while asked for.
	/// </summary>
	public class TrackPhysics
	{
		private const string TERRAIN_ASSETNAME = "PhysicTerrain.bytes";

		private static readonly string[] CollisionGroups = { "trackColl", "obstacleColl" };

		public TrackCollision qN = new TrackCollision();

		private PhysicsManager physic;

		private string trackName;

		private TriangleGrid terrain;

		private Dictionary<string, List<Collider2>> groups = new Dictionary<string, List<Collider2>>();

		public TrackPhysics(PhysicsManager physic, string trackName, bool unused)
		{
			this.physic = physic;
			this.trackName = trackName;
		}

		/// <summary>Loads the terrain and finds the scene's collision objects; false when the terrain is missing.</summary>
		public bool A(bool reportMissing)
		{
			string path = "Physic/" + this.trackName + "/" + TERRAIN_ASSETNAME;
			TextAsset asset = AssetBundleManager.LoadBundledAsset(null, path, true) as TextAsset;
			if (asset != null)
			{
				using (MemoryStream stream = new MemoryStream(asset.bytes))
				{
					this.terrain = Serializer.Deserialize<TriangleGrid>(stream);
				}
				// The asset is unloaded only after the stream has been fully deserialized.
				Resources.UnloadAsset(asset);
			}
			else if (reportMissing)
			{
				Globals.ReportError("track terrain not found: " + path, null);
			}
			// Cleared first so a repeated call does not add the same objects twice.
			this.qN.TrackCollisionUnity.Clear();
			foreach (string group in CollisionGroups)
			{
				// Indices are probed from 0 up to the first missing object, so a gap in the
				// numbering ends the search for that group.
				for (int i = 0; GameRaceWorld.FindSceneObject(group, i) != null; i++)
				{
					this.qN.TrackCollisionUnity.Add(GameRaceWorld.FindSceneObject(group, i));
				}
			}
			// A miss does not clear an earlier terrain, so a later call can still return true.
			return this.terrain != null;
		}

		/// <summary>Puts the terrain (ground, key 0) and the collision objects (obstacles, key 1, off) into the physics world.</summary>
		public void A()
		{
			this.groups.Clear();
			if (this.terrain != null)
			{
				List<PhysVector> vertices = new List<PhysVector>();
				// Every triangle gets its own three vertices and index i points at vertex i. For
				// example, 2 triangles give 6 vertices and the indices 0 to 5.
				int[] triangles = new int[this.terrain.GetTriangleCount() * 3];
				for (int i = 0; i < triangles.Length; i++)
				{
					vertices.Add(PhysicsConverter.ToInternalVector(this.terrain.GetVertex(this.terrain.TriangleVertexIndices[i])));
					triangles[i] = i;
				}
				Jf ground = new Jf();
				ground.Bce = new TriangleMeshShape(vertices, triangles);
				this.AddBody(ground, 0);
			}
			foreach (GameObject go in this.qN.TrackCollisionUnity)
			{
				MeshFilter filter = go.GetComponent<MeshFilter>();
				// Objects without a MeshFilter get no body and belong to no group.
				if (filter == null)
				{
					continue;
				}
				Collider2 body = this.AddBody(this.physic.Config.CreateTrimesh(filter.sharedMesh, go.transform), 1);
				// This passes true, the same value A(group, false) passes, so every group starts
				// switched off.
				body.a(true);
				// Trailing digits are dropped, so "trackColl12" and "trackColl3" share the group
				// "trackColl".
				string group = go.name.TrimEnd("0123456789".ToCharArray());
				if (!this.groups.ContainsKey(group))
				{
					this.groups[group] = new List<Collider2>();
				}
				this.groups[group].Add(body);
			}
		}

		/// <summary>Switches the collision objects of a group on or off.</summary>
		public void A(string group, bool enabled)
		{
			List<Collider2> bodies;
			// An unknown group name is ignored.
			if (this.groups.TryGetValue(group, out bodies))
			{
				foreach (Collider2 body in bodies)
				{
					body.a(!enabled);
				}
			}
		}

		private Collider2 AddBody(AirModel shape, int key)
		{
			Collider2 body = this.physic.Cast(shape, false);
			body.AttachTo(new KeyedSample(key, 1.0));
			this.physic.AddObject(body);
			return body;
		}

		/// <summary>The track's collision objects of the scene.</summary>
		public class TrackCollision
		{
			public List<GameObject> TrackCollisionUnity = new List<GameObject>();
		}
	}
}
