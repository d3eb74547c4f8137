/*
 * Builds classic gradient noise in one, two and three dimensions from tables that are filled once,
 * with random values, when each instance is created. It also holds two protobuf-serializable
 * containers that keep keys and values in parallel lists aligned by index. Each NoiseND call runs
 * the same steps. Setup maps each coordinate to a lattice cell and an in-cell offset. The
 * permutation table then hashes the cell corners to gradient rows. Each corner's gradient is
 * dotted with its offset, and the results are blended with SCurve and Lerp.
 */
using ProtoBuf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
namespace App.Serialization
{
	public class GradientNoise
	{
		/// <summary>
		/// TableMask wraps lattice indices into 0..255. Offset is added before truncation so that
		/// negative inputs above -4096 become positive and floor correctly.
		/// </summary>
		private const int TableSize = 256;
		private const int TableMask = 255;
		private const int Offset = 4096;
		/// <summary>
		/// 514 entries leave room for index sums such as permutation[left + by1] or b00 + bz1,
		/// which reach at most 255 + 255 = 510, with no extra masking.
		/// </summary>
		private float[] gradients1D = new float[514];
		private float[,] gradients2D = new float[514, 2];
		private float[,] gradients3D = new float[514, 3];
		private int[] permutation = new int[514];
		public GradientNoise()
		{
			// An unseeded Random is used, so each instance produces a different noise field.
			System.Random random = new System.Random();
			int i = 0;
			while (i < TableSize)
			{
				this.permutation[i] = i;
				// Next(512) returns 0..511, which gives values from -1 up to 511/256 - 1 ≈ 0.996.
				this.gradients1D[i] = (random.Next(512) - 256) / 256f;
				for (int j = 0; j < 2; j++)
				{
					this.gradients2D[i, j] = (random.Next(512) - 256) / 256f;
				}
				this.Normalize(ref this.gradients2D[i, 0], ref this.gradients2D[i, 1]);
				for (int j = 0; j < 3; j++)
				{
					this.gradients3D[i, j] = (random.Next(512) - 256) / 256f;
				}
				this.Normalize(ref this.gradients3D[i, 0], ref this.gradients3D[i, 1], ref this.gradients3D[i, 2]);
				i++;
			}
			// Shuffles entries 255 down to 1, swapping each with a random entry anywhere in the
			// table; the loop stops before index 0.
			while (--i != 0)
			{
				int value = this.permutation[i];
				int swapIndex = random.Next(TableSize);
				this.permutation[i] = this.permutation[swapIndex];
				this.permutation[swapIndex] = value;
			}
			i = 0;
			// Copies entries 0..257 into 256..513 so that any index up to 513 reads the same value
			// as that index modulo 256.
			while (i < 258)
			{
				this.permutation[TableSize + i] = this.permutation[i];
				this.gradients1D[TableSize + i] = this.gradients1D[i];
				for (int j = 0; j < 2; j++)
				{
					this.gradients2D[TableSize + i, j] = this.gradients2D[i, j];
				}
				for (int j = 0; j < 3; j++)
				{
					this.gradients3D[TableSize + i, j] = this.gradients3D[i, j];
				}
				i++;
			}
		}
		/// <summary>
		/// Worked case x = 0.25: Setup gives b0 = 0, b1 = 1, r0 = 0.25, r1 = -0.75; sx = 0.0625 ×
		/// 2.5 = 0.15625. The result is a blend of 0.25·g0 and -0.75·g1, and it is exactly 0 at
		/// integer x.
		/// </summary>
		public float Noise1D(float x)
		{
			int bx0;
			int bx1;
			float rx0;
			float rx1;
			this.Setup(x, out bx0, out bx1, out rx0, out rx1);
			float sx = this.SCurve(rx0);
			float u = rx0 * this.gradients1D[this.permutation[bx0]];
			float v = rx1 * this.gradients1D[this.permutation[bx1]];
			return this.Lerp(sx, u, v);
		}
		public float Noise2D(float x, float y)
		{
			int bx0;
			int bx1;
			float rx0;
			float rx1;
			this.Setup(x, out bx0, out bx1, out rx0, out rx1);
			int by0;
			int by1;
			float ry0;
			float ry1;
			this.Setup(y, out by0, out by1, out ry0, out ry1);
			// Hashes the x corner first and then adds the y index, so each of the four corners
			// gets its own gradient row.
			int left = this.permutation[bx0];
			int right = this.permutation[bx1];
			int b00 = this.permutation[left + by0];
			int b10 = this.permutation[right + by0];
			int b01 = this.permutation[left + by1];
			int b11 = this.permutation[right + by1];
			float sx = this.SCurve(rx0);
			float sy = this.SCurve(ry0);
			float u = this.Dot(rx0, ry0, this.gradients2D[b00, 0], this.gradients2D[b00, 1]);
			float v = this.Dot(rx1, ry0, this.gradients2D[b10, 0], this.gradients2D[b10, 1]);
			// Blends along x on row y0 and on row y1, then blends those two along y.
			float low = this.Lerp(sx, u, v);
			u = this.Dot(rx0, ry1, this.gradients2D[b01, 0], this.gradients2D[b01, 1]);
			v = this.Dot(rx1, ry1, this.gradients2D[b11, 0], this.gradients2D[b11, 1]);
			float high = this.Lerp(sx, u, v);
			return this.Lerp(sy, low, high);
		}
		public float Noise3D(float x, float y, float z)
		{
			int bx0;
			int bx1;
			float rx0;
			float rx1;
			this.Setup(x, out bx0, out bx1, out rx0, out rx1);
			int by0;
			int by1;
			float ry0;
			float ry1;
			this.Setup(y, out by0, out by1, out ry0, out ry1);
			int bz0;
			int bz1;
			float rz0;
			float rz1;
			this.Setup(z, out bz0, out bz1, out rz0, out rz1);
			// Same corner hashing as Noise2D, with the z index added last. Eight corner dot
			// products are reduced by x, then y, then z blends.
			int left = this.permutation[bx0];
			int right = this.permutation[bx1];
			int b00 = this.permutation[left + by0];
			int b10 = this.permutation[right + by0];
			int b01 = this.permutation[left + by1];
			int b11 = this.permutation[right + by1];
			float sx = this.SCurve(rx0);
			float sy = this.SCurve(ry0);
			float sz = this.SCurve(rz0);
			float u = this.Dot(rx0, ry0, rz0, this.gradients3D[b00 + bz0, 0], this.gradients3D[b00 + bz0, 1], this.gradients3D[b00 + bz0, 2]);
			float v = this.Dot(rx1, ry0, rz0, this.gradients3D[b10 + bz0, 0], this.gradients3D[b10 + bz0, 1], this.gradients3D[b10 + bz0, 2]);
			float low = this.Lerp(sx, u, v);
			u = this.Dot(rx0, ry1, rz0, this.gradients3D[b01 + bz0, 0], this.gradients3D[b01 + bz0, 1], this.gradients3D[b01 + bz0, 2]);
			v = this.Dot(rx1, ry1, rz0, this.gradients3D[b11 + bz0, 0], this.gradients3D[b11 + bz0, 1], this.gradients3D[b11 + bz0, 2]);
			float high = this.Lerp(sx, u, v);
			float near = this.Lerp(sy, low, high);
			u = this.Dot(rx0, ry0, rz1, this.gradients3D[b00 + bz1, 0], this.gradients3D[b00 + bz1, 1], this.gradients3D[b00 + bz1, 2]);
			v = this.Dot(rx1, ry0, rz1, this.gradients3D[b10 + bz1, 0], this.gradients3D[b10 + bz1, 1], this.gradients3D[b10 + bz1, 2]);
			low = this.Lerp(sx, u, v);
			u = this.Dot(rx0, ry1, rz1, this.gradients3D[b01 + bz1, 0], this.gradients3D[b01 + bz1, 1], this.gradients3D[b01 + bz1, 2]);
			v = this.Dot(rx1, ry1, rz1, this.gradients3D[b11 + bz1, 0], this.gradients3D[b11 + bz1, 1], this.gradients3D[b11 + bz1, 2]);
			high = this.Lerp(sx, u, v);
			float far = this.Lerp(sy, low, high);
			return this.Lerp(sz, near, far);
		}
		private float Dot(float x, float y, float gx, float gy)
		{
			return x * gx + y * gy;
		}
		private float Dot(float x, float y, float z, float gx, float gy, float gz)
		{
			return x * gx + y * gy + z * gz;
		}
		private float Lerp(float t, float a, float b)
		{
			return a + t * (b - a);
		}
		private void Normalize(ref float x, ref float y)
		{
			float length = (float)System.Math.Sqrt((double)(x * x + y * y));
			x = x / length;
			y = y / length;
		}
		private void Normalize(ref float x, ref float y, ref float z)
		{
			float length = (float)System.Math.Sqrt((double)(x * x + y * y + z * z));
			x = x / length;
			y = y / length;
			z = z / length;
		}
		/// <summary>
		/// Computes 3t² − 2t³, which maps 0→0, 0.5→0.5 and 1→1 with zero slope at both ends, so
		/// cell borders join smoothly.
		/// </summary>
		private float SCurve(float t)
		{
			return t * t * (3f - 2f * t);
		}
		/// <summary>
		/// Worked case value = -0.25: t = 4095.75, so b0 = 4095 &amp; 255 = 255, b1 wraps to 0, r0
		/// = 0.75 and r1 = -0.25.
		/// </summary>
		private void Setup(float value, out int b0, out int b1, out float r0, out float r1)
		{
			float t = value + Offset;
			b0 = ((int)t & TableMask);
			b1 = (b0 + 1 & TableMask);
			r0 = t - (int)t;
			r1 = r0 - 1f;
		}
	}
	[ProtoContract]
	public class BlobTable
	{
		[ProtoMember(1)]
		public List<string> Keys = new List<string>();
		[ProtoMember(2)]
		public List<byte[]> Values = new List<byte[]>();
		/// <summary>
		/// Linear search that returns the value for the first matching key, or null; it relies on
		/// Values having an entry at each index that Keys has.
		/// </summary>
		public byte[] Find(string key)
		{
			for (int i = 0; i < this.Keys.Count; i++)
			{
				if (this.Keys[i] == key)
				{
					return this.Values[i];
				}
			}
			return null;
		}
	}
	/// <summary>
	/// Keys and values are serialized as parallel protobuf fields 1 and 2; every method keeps them
	/// the same length and aligned.
	/// </summary>
	[ProtoContract, DefaultMember("Item")]
	public class SerializableDictionary<TKey, TValue>
	{
		private class PairEnumerator : IDisposable, IEnumerator, IEnumerator<KeyValuePair<TKey, TValue>>
		{
			private SerializableDictionary<TKey, TValue> dictionary;
			private int index = -1;
			public PairEnumerator(SerializableDictionary<TKey, TValue> dictionary)
			{
				this.dictionary = dictionary;
			}
			object IEnumerator.Current
			{
				get
				{
					return this.Current;
				}
			}
			public void Dispose()
			{
			}
			/// <summary>
			/// Reads the count again on each call, so the enumeration follows removals made while
			/// it runs.
			/// </summary>
			public bool MoveNext()
			{
				if (this.index + 1 >= this.dictionary.GetCount())
				{
					return false;
				}
				this.index++;
				return true;
			}
			public void Reset()
			{
				this.index = -1;
			}
			public KeyValuePair<TKey, TValue> Current
			{
				get
				{
					// Throws before the first MoveNext and after MoveNext has returned false.
					if (this.index < 0 || this.index >= this.dictionary.GetCount())
					{
						throw new InvalidOperationException();
					}
					return new KeyValuePair<TKey, TValue>(this.dictionary.keys[this.index], this.dictionary.values[this.index]);
				}
			}
		}
		[ProtoMember(1)]
		private List<TKey> keys = new List<TKey>();
		[ProtoMember(2)]
		private List<TValue> values = new List<TValue>();
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return new SerializableDictionary<TKey, TValue>.PairEnumerator(this);
		}
		public void Add(KeyValuePair<TKey, TValue> item)
		{
			this.Add(item.Key, item.Value);
		}
		public void Clear()
		{
			this.keys.Clear();
			this.values.Clear();
		}
		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			// Only the key is compared; the pair's value is ignored.
			return this.keys.Contains(item.Key);
		}
		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			return this.RemoveKey(item.Key);
		}
		public int GetCount()
		{
			return this.keys.Count;
		}
		public bool GetIsReadOnly()
		{
			return false;
		}
		public bool ContainsKey(TKey key)
		{
			return this.keys.Contains(key);
		}
		/// <summary>
		/// Removing first keeps each key unique; updating an existing key moves it to the end of
		/// enumeration order.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			this.RemoveKey(key);
			this.keys.Add(key);
			this.values.Add(value);
		}
		public bool RemoveKey(TKey key)
		{
			// Linear lookup that calls Equals on each stored key, so a stored null key would throw
			// here.
			int index = this.keys.FindIndex((TKey candidate) => candidate.Equals(key));
			if (index < 0)
			{
				return false;
			}
			this.keys.RemoveAt(index);
			this.values.RemoveAt(index);
			return true;
		}
		public bool TryGetValue(TKey key, out TValue value)
		{
			value = default(TValue);
			int index = this.keys.FindIndex((TKey candidate) => candidate.Equals(key));
			if (index < 0)
			{
				return false;
			}
			value = this.values[index];
			return true;
		}
		public TValue GetItem(TKey key)
		{
			int index = this.keys.FindIndex((TKey candidate) => candidate.Equals(key));
			if (index < 0)
			{
				throw new KeyNotFoundException();
			}
			return this.values[index];
		}
		public void SetItem(TKey key, TValue value)
		{
			this.Add(key, value);
		}
		/// <summary>
		/// Returns the live backing list; changing it directly can break the alignment with values.
		/// </summary>
		public ICollection<TKey> GetKeys()
		{
			return this.keys;
		}
		public ICollection<TValue> GetValues()
		{
			return this.values;
		}
	}
	[ExecuteInEditMode, ObfuscatorSkipMonoWarning]
	public class InitBehaviour : MonoBehaviour
	{
		public void Awake()
		{
		}
	}
}
public class ObfuscatorSkipMonoWarningAttribute : ObfuscatorAttribute
{
	public bool Derivates = false;
}
