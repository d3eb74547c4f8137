/*
 * Converts objects to and from protobuf-net bytes, and maps resource names to [ProtoContract]
 * types. InitializeContractTypes scans this assembly once. It fills a contract-name-to-type table
 * and registers inheritance in RuntimeTypeModel.Default, so derived types can be read and written
 * through their base type. LoadAssetObject reads a type name from an asset path, runs that setup
 * lazily if the table is still null, and deserializes the asset bytes as that type.
 * Deserialization failures are reported through Globals and return null, while Serialize and the
 * base64 decode in DeserializeBase64 have no catch. A separate static string-to-string table is
 * kept by GetStoredValue and SetStoredValue.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Reflection;
using UnityEngine;
using Core;

namespace App.Serialization
{
	public class MagicSerializer
	{
		public const string ProtoBufName = "ProtoBuf";
		public const string ProtoBufFolderPrefix = "ProtoBuf/";
		
		/// <summary>
		/// Keys are the non-empty Name values of [ProtoContract] attributes, so a contract with no
		/// Name is never added and LoadAssetObject cannot find it. The table stays null until
		/// InitializeContractTypes runs, and LoadAssetObject uses that null as its trigger for lazy
		/// setup.
		/// </summary>
		private static Dictionary<string, Type> lookup_name_to_type;
		/// <summary>
		/// This flag is set before any setup work, so a second call returns true even when the
		/// first call reported errors.
		/// </summary>
		private static bool m_is_inited = false;
		
		/// <summary>
		/// Read-only view of the values put in by SetStoredValue; it reflects later changes to the
		/// table.
		/// </summary>
		public static IEnumerable<string> StoredValues
		{
			get { return lookup_statname_to_typename.Values; }
		}
		
		/// <summary>
		/// An invalid base64 string makes FromBase64String throw here, outside the catch in
		/// Deserialize, so the caller gets the exception instead of null.
		/// </summary>
		public static T DeserializeBase64<T> (string base64_string) where T : class
		{
			return Deserialize<T>(System.Convert.FromBase64String(base64_string));
		}
		
		/// <summary>
		/// Despite the parameter name, the bytes are read as protobuf data as given, with no base64
		/// decoding. Any exception from protobuf-net is reported, with the inner exception's
		/// message as a second error when there is one, and null is returned.
		/// </summary>
		public static T Deserialize<T> (byte[] base64_bytes) where T : class
		{
			try
			{
				MemoryStream str = new MemoryStream(base64_bytes);
				T ret = ProtoBuf.Serializer.Deserialize<T>(str);
				return ret;
			}
			catch (System.Exception exc)
			{
				Globals.ReportException(string.Format("MagicSerializer.Deserialize<{0}>: deserialization failed:", typeof(T).Name), exc);
				
				
				if (exc.InnerException != null)
				{
					Globals.ReportError("InnerException:\n" + exc.InnerException.Message);
				}
				
				
				return null;
			}
		}

		public static bool InitializeContractTypes()
		{
			if (m_is_inited)
				return true;
			
			m_is_inited = true;
			
			// Only duplicate contract names set this flag; the subtype problems reported later
			// leave it unchanged, so the return value covers name clashes alone.
			var hasErrors = false;
			
			
			lookup_name_to_type = new Dictionary<string, Type>();
			if (lookup_statname_to_typename == null)
				lookup_statname_to_typename = new Dictionary<string, string>();
			
			
			// Only types in the assembly that defines MagicSerializer are scanned, so contracts in
			// other assemblies are not registered.
			Type[] types_core = Assembly.GetAssembly(typeof(MagicSerializer)).GetTypes();
			List<Type> types_all = (from type in types_core where GetProtoContract(type) != null select type).ToList();
			
			
			var atop_shouldAdd = new List<Type>();
			var types_of_bases = new Dictionary<Type, List<Type>>();
			
			foreach (var it_child in types_all)
			{
				
					#region 楦烇綖鞙勴柧摮⑺箯皙
					
					{
						var attr = GetProtoContract(it_child);
						if (!string.IsNullOrEmpty(attr.Name))
						{
							Type type_with_same_name;
						// On a name clash the first type found keeps the name. The continue skips
						// the leaf step below, so the later type is not passed to ResolveLeafType
						// from its own entry.
						if (lookup_name_to_type.TryGetValue(attr.Name, out type_with_same_name))
						{
							Globals.ReportError(string.Format(
							"proto serialization setup failure detected: The same name {0} is used for type {1} and {2}",
							attr.Name, type_with_same_name.Name, it_child.Name));
							hasErrors = true;
							continue;
						}
						else
						{
						lookup_name_to_type.Add(attr.Name, it_child);
						}
					}
				}
				
					#endregion
				
					#region 頃わ剳破皰ś皙瞳

					
					{
						// The result of Globals.ResolveLeafType, not it_child itself, feeds the
						// base-type walk below. The list check keeps each result once, even when
						// several types resolve to it.
						var type_base = Globals.ResolveLeafType(it_child, types_all, false);
						
						// Avoid duplicates
						if (!atop_shouldAdd.Contains(type_base))
							atop_shouldAdd.Add(type_base);
					}
					
					#endregion
				} // Foreach
				
				
				// Walks each collected type up its base chain. Every ancestor that carries
				// [ProtoContract] directly gets the type one step below it on that path. For C : B
				// : A, all contracts, B gets C and A gets B.
				foreach (var type_current in atop_shouldAdd)
				{
					
					var type_baseOfCurrent = type_current;
					var type_currentTmp = type_baseOfCurrent.BaseType;
					
					// Walk up the base types until System.Object is reached
					while (type_currentTmp != null && type_currentTmp != typeof(object))
					{
						// Does the base type contain the ProtoContract attribute?
						if (GetProtoContract(type_currentTmp) != null)
						{
							if (!types_of_bases.ContainsKey(type_currentTmp))
								types_of_bases.Add(type_currentTmp, new List<Type>());
							
							// Check to make sure we're not adding duplicates
							if (!types_of_bases[type_currentTmp].Contains(type_baseOfCurrent))
								types_of_bases[type_currentTmp].Add(type_baseOfCurrent);
						}
						
						type_baseOfCurrent = type_currentTmp;
						type_currentTmp = type_baseOfCurrent.BaseType;
					}
				}
				
				// Each parent's children are numbered on their own, so lookup_secondKeyToType only
				// catches clashes within one parent.
				foreach (var child_derived in types_of_bases)
				{
					Type type_baseOfCurrent = child_derived.Key;
					
					List<Type> atop_types = child_derived.Value;
					
					Dictionary<int, Type> lookup_secondKeyToType = new Dictionary<int, Type>();
					
					
					for (int i_curChild = 0; i_curChild < atop_types.Count; i_curChild++)
					{
						var type_childCur = atop_types[i_curChild];
						
						#region 豎ī魔皖伎膹意钻霧囤

						
						// Registration goes into the process-wide default model that Serialize,
						// Deserialize and LoadAssetObject use, and a subtype already present there
						// is left unchanged.
						var model = ProtoBuf.Meta.RuntimeTypeModel.Default[type_baseOfCurrent];
						
						var atop_subtypes = model.GetSubtypes();
						
						if (atop_subtypes != null && atop_subtypes.Any(q => q.DerivedType.Type == type_childCur))
						{
							// Already has this exact type marked
						}
						else
						{
							// With a single child the field number is 1000 plus its index, which
							// is 1000 because the index is 0. With two or more children, each must
							// carry a positive IdForParent that is unique for this parent, for
							// example 5 and 7, and that value is used instead.
							int n_fieldNumForSubType = 1000 + i_curChild;
							
							if (atop_types.Count > 1)
							{
								var attr = GetIdForParent(type_childCur);
								
								// Skip if IdForParent is invalid
								if (attr.IdForParent <= 0)
								{
									Globals.ReportError(string.Format("InitProtoTypes AddSubType failed for ({0})." +
									                         "\nFound multiple childs for the parent but this type is missing a neccessary IdForParent." +
									                         "\nParent: ({1}), Child: ({0})",
									                         type_childCur, type_baseOfCurrent));
									                         // The child is skipped for this parent without
									                         // setting hasErrors.
									                         continue;
								}
								if (lookup_secondKeyToType.ContainsKey(attr.IdForParent))
								{
									Globals.ReportError(string.Format("InitProtoTypes AddSubType failed for ({0})." +
									                         "\nThe same IdForParent ({2}) is used for type ({0}) and ({1})",
									                         type_childCur,
									                         lookup_secondKeyToType[attr.IdForParent],
									                         attr.IdForParent));
									                         continue;
								}
								
								n_fieldNumForSubType = attr.IdForParent;
							}
							
							// Recorded so that a later sibling reusing the same IdForParent is
							// rejected.
							lookup_secondKeyToType[n_fieldNumForSubType] = type_childCur;
							
							model.AddSubType(n_fieldNumForSubType, type_childCur);
						}
						
						#endregion
					}
				}
				
				return !hasErrors;
			}
			
			public static T LoadAsset<T> (ProtoAsset objState) where T : class
			{
				// The as cast yields null both when loading fails and when the loaded object is
				// not a T.
				return MagicSerializer.LoadAssetObject(objState) as T;
			}
			
			public static object LoadAssetObject(ProtoAsset objState)
			{
				// Only names ending in .protobuf.bytes are read. Errors here and in the type
				// lookup below are reported only when B_isCurrStateOfLoadingSM is true; otherwise
				// null is returned silently.
				if (!objState.name.EndsWith(".protobuf.bytes"))
				{
					if (objState.B_isCurrStateOfLoadingSM)
					{
						Globals.ReportError("deserialization of '" + objState.name + "' failed, expected file of type '.protobuf.bytes'");
					}
					return null;
				}
				
				// Extract the type name from the resource path
				var match = Regex.Match(objState.name, ProtoBufName + "/([^\\\\/]*)\\.protobuf\\.bytes$");
				
				// The pattern takes the file name that comes right after a ProtoBuf folder and
				// holds no slash or backslash. "Data/ProtoBuf/Level.protobuf.bytes" gives "Level",
				// while a file in a subfolder of ProtoBuf does not match and returns null.
				if (!match.Success)
				{
					Globals.NoOp();
					return null;
				}
				
				if (lookup_name_to_type == null)
					InitializeContractTypes();
				
				// Group 1 is matched against the contract Name values, not the CLR type name.
				string str_typeName = match.Groups[1].Value;
				
				Type type_actual;
				if (!lookup_name_to_type.TryGetValue(str_typeName, out type_actual))
				{
					if (objState.B_isCurrStateOfLoadingSM)
						Globals.ReportError("deserialization of '" + objState.name + "'failed, no correspondingly named [ProtoContract] found");
					return null;
				}
				
				byte[] bytes = objState.GetBytes();
				if (bytes == null)
					return null;
				
				using (var stream = new MemoryStream(bytes))
				{
					try
					{
						// Passing null as the value makes protobuf-net build a new instance of
						// type_actual.
						return ProtoBuf.Meta.RuntimeTypeModel.Default.Deserialize(stream, null, type_actual);
					}
					catch (Exception ex)
					{
						Globals.ReportException("failed to deserialize '" + objState.name + "', type '" + type_actual.Name + "'", ex);
						return null;
					}
				}
			}
			
			
			/// <summary>
			/// This table is separate from the contract tables; InitializeContractTypes only
			/// creates it if it is null and never clears it.
			/// </summary>
			private static Dictionary<string, string> lookup_statname_to_typename = new Dictionary<string, string>();
			
			/// <summary>
			/// Returns null for an unknown key, and a stored null value also comes back as null.
			/// </summary>
			public static string GetStoredValue(string str_stateName)
			{
				string str_result = null;
				if (!lookup_statname_to_typename.TryGetValue(str_stateName, out str_result))
					return null;
				else
					return str_result;
			}
			
			
			/// <summary>
			/// Overwrites any earlier value for k1.
			/// </summary>
			public static void SetStoredValue (string k1, string k2)
			{
				lookup_statname_to_typename[k1] = k2;
			}
			
			#region 豎ī

			
			public static void LogSerializedObject(object objState, string str_statName)
			{
				// Serialize has no catch, so a serialization exception reaches the caller before
				// Globals.WriteFile2 is called.
				Globals.WriteFile2(str_statName, Serialize(objState));
			}
			
			
			/// <summary>
			/// Serialize the specified objState.
			/// </summary>
			public static byte[] Serialize (object objState)
			{
				using (var stream = new MemoryStream())
				{
					// ToArray copies only the written bytes, not the stream's spare buffer
					// capacity.
					ProtoBuf.Serializer.Serialize(stream, objState);
					return stream.ToArray();
				}
			}

			
			#endregion

			#region 鋁啶膵おむ




			private static ProtoBuf.ProtoContractAttribute GetProtoContract(Type it_child)
			{
				// With inherit set to false, only attributes declared on the type itself count;
				// the base-chain walk relies on this to test each ancestor separately.
				IEnumerable<object> childAttributes = it_child.GetCustomAttributes(typeof(ProtoBuf.ProtoContractAttribute), false);
				return childAttributes.OfType<ProtoBuf.ProtoContractAttribute>().FirstOrDefault();
			}

			
			private static ProtoIdForParentAttribute GetIdForParent(Type it_child)
			{
				// A type without the attribute gets a newly constructed ProtoIdForParentAttribute,
				// so callers can read IdForParent without a null check.
				return it_child.GetCustomAttributes(typeof(ProtoIdForParentAttribute), false).OfType<ProtoIdForParentAttribute>().FirstOrDefault() ?? new ProtoIdForParentAttribute();
			}

			private static bool HasProtoContract(Type it_child)
			{
				return GetProtoContract(it_child) != null;
			}

			#endregion
			
		}	// MagicSerializer
		
	}	// App.Serialization
