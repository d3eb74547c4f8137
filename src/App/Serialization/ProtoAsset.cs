using UnityEngine;

namespace App.Serialization
{
	/// <summary>
	/// A protobuf asset: a resource named "ProtoBuf/[contract name].protobuf.bytes" that MagicSerializer reads
	/// as the [ProtoContract] of that name.
	/// </summary>
	public class ProtoAsset
	{
		public string name;

		/// <summary>
		/// Whether a failure to read the asset is reported
		/// </summary>
		public bool B_isCurrStateOfLoadingSM;

		private TextAsset asset;

		public ProtoAsset(string name, TextAsset asset, bool reportFailures)
		{
			this.name = name;
			this.asset = asset;
			this.B_isCurrStateOfLoadingSM = reportFailures;
		}

		/// <summary>
		/// Null when no TextAsset was supplied, so a missing resource shows up as null bytes rather
		/// than an exception.
		/// </summary>
		public byte[] GetBytes()
		{
			return asset != null ? asset.bytes : null;
		}
	}
}
