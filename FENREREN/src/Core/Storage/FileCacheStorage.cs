/*
 * Concrete file backend for FileCacheService. It writes memCache as one JSON string, optionally
 * compressed with CLZF2, into a BinaryFormatter stream at path/key+extension, and reads it back
 * the same way. Loading parses the JSON and rebuilds every CacheModel through DataModelFactory,
 * replacing memCache entirely. The nested binder restricts the formatter to string and byte[], the
 * two payload shapes written here.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using FENREREN.Lib.Loom;
using FENREREN.Lib.CLZF2;
using FENREREN.Lib.JsonUtil;
using FENREREN.Core.Interfaces;
using FENREREN.Core.Utils;

namespace FENREREN.Core.Storage
{
	internal class FileCacheStorage : FileCacheService
	{
		/// <summary>
		/// encode selects the compressed byte[] payload instead of the plain string. A file must be
		/// read with the same setting it was written with, because LoadSyncHelper casts the
		/// deserialized object to the type it expects.
		/// </summary>
		internal FileCacheStorage(bool encode,string path, string key, string extension) {
			compressAndEncodeData = encode;
			this.path = path;
			this.key = key;
			this.extension = extension;
		}

		public override bool SaveSyncHelper() {
			byte[] dataCompressed = null;
			if (memCache == null) {
				throw new System.ArgumentNullException("data cannot be null.");
			}
			string data = JsonUtil.Serialize(memCache);
			if (compressAndEncodeData) {
				// Compression works on the ASCII bytes of the JSON, and LoadSyncHelper decodes
				// with ASCII to match.
				dataCompressed = CLZF2.Compress(System.Text.Encoding.ASCII.GetBytes(data));
			}
			string file = Path.Combine (path, key + extension);
			// FileMode.Create truncates an existing file, so a save always replaces the whole
			// target.
			using (FileStream fs = File.Open(file, FileMode.Create)) {
				BinaryFormatter f = new BinaryFormatter ();
				f.Binder = new VersionDeserializationBinder();
				if (compressAndEncodeData && dataCompressed != null) {
					f.Serialize (fs, dataCompressed);
				} else {
					f.Serialize (fs, data);
				}
				fs.Close ();
			}
			// Always true; failures surface as exceptions, which SaveSync passes on and Save turns
			// into a false callback.
			return true;
		}

		public override bool DeleteFileSyncHelper() {
			// Only the file for the current extension is deleted; the copy under the other
			// extension stays.
			string file = Path.Combine (path, key + extension);
			if(File.Exists(file)) {
				File.Delete (file);
				return true;
			}
			else {
				throw new FileNotFoundException();
			}
		}

		public override bool LoadSyncHelper() {
			string data = null;
			string file = Path.Combine (path, key + extension);
			if(file == null || !File.Exists(file)) {
				throw new FileNotFoundException ();
			} else {
				using (FileStream fs = File.Open (file, FileMode.Open)) {
					BinaryFormatter f = new BinaryFormatter ();
					f.Binder = new VersionDeserializationBinder();
					try {
						if (compressAndEncodeData) {
							byte[] dataCompressed = (byte[])f.Deserialize (fs);
							byte[] decompressed = CLZF2.Decompress (dataCompressed);
							data = System.Text.Encoding.ASCII.GetString (decompressed);
						} else {
							data = (string)f.Deserialize (fs);
						}
					} finally {
						fs.Close ();
					}
				}
			}
			
			bool result = false;
			if (data != null) {
				// Each top-level JSON entry maps a user key to the nested dictionary of one
				// CacheModel.
				Dictionary<string,object> dict = JsonUtil.Deserialize(data);
				// A fresh map replaces memCache, so keys set in memory but absent from the file
				// are dropped.
				this.memCache = new Dictionary<string, CacheModel> ();
				foreach(KeyValuePair<string,object> item in dict) {
					CacheModel model = Utils.DataModelFactory.CreateDataModel<FileCacheService.CacheModel>(item.Value as Dictionary<string,object>);
					this.memCache.Add (item.Key, model);
				}
				result = true;
			}
			return result;
	
		}
		
		/// <summary>
		/// Ignores versions on deserialization and accepts only the cache's own payload types
		/// </summary>
		public sealed class VersionDeserializationBinder : SerializationBinder
		{
			public VersionDeserializationBinder() {
			}
			
			public override System.Type BindToType(string assemblyName, string typeName)
			{
				if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
				{
					Type typeToDeserialize = null;
					
					// The assembly name recorded in the stream is replaced with the executing
					// assembly's, so the version written in the file plays no part in resolving
					// the type.
					assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
					
					// The following line of code returns the type. 
					typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
					
					// Anything that resolves to neither string nor byte[] is rejected with
					// SerializationException; an empty assembly or type name returns null instead.
					if (typeToDeserialize != typeof(string) && typeToDeserialize != typeof(byte[])) {
						throw new SerializationException("Unexpected type in cache file");
					}
					
					return typeToDeserialize;
				}
				
				return null;
			}
		}
	}
}
