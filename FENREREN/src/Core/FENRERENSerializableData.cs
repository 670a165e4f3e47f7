using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Collections.Generic;
using FENREREN.Core.Utils;
using FENREREN.Core.Storage;
using System.Linq;

namespace FENREREN.Core
{
	/// <summary>
	/// Base for types serialized by walking every instance and static field across the whole type
	/// chain. Field names are the keys.
	/// </summary>
	[Serializable]
	public abstract class FENRERENSerializableData : ISerializable
	{		
		private const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		//this protected constructor is required when sending out the object.
		protected internal FENRERENSerializableData() : base() {}

		/// <summary>
		/// Special constructor for deserializing the object from the stream.
		/// What does SerializationInfo contain? An Enumerator of keys and objects.
		/// </summary>
		/// <param name="info">
		/// A <see cref="SerializationInfo"/>
		/// </param>
		/// <param name="context">
		/// A <see cref="StreamingContext"/>
		/// </param>
		public FENRERENSerializableData(SerializationInfo info, StreamingContext context)
		{
			// Walks up to object so that fields declared in base classes are restored too.
			for (Type t = this.GetType (); t != null; t = t.BaseType) {
				//Get all the fields from our serialized class (as defined by its FieldInfo info)
				var classFields = t.GetFields (BINDING_FLAGS | BindingFlags.DeclaredOnly);

				foreach(var classField in classFields){

					//Do not serialize constants
					if(classField.IsLiteral){
						continue;
					}

					try{
						// Fields missing from the stream are skipped, so older saved data loads
						// with defaults for new fields.
						DeserializeValue(info, classField);
					}catch(SerializationException){
						Logger.I("Serialization Exception class type:{0} name: {1}",GetType(), classField.Name);
					}					
				}
			}
		}
		
		/// <summary>
		/// WARNING: USE OF THIS METHOD IS PROHIBITED.
		/// Use primitive or serializable objects instead of complex classes.
		/// If this is not possible, you can wrap your class on a Dictionary&lt;string,object&gt;(type) on your object and override
		/// SetObjectData/GetObjectData.
		/// This method is used to serialize the object. What that means is that we tell what we want to store. Since the class
		/// might change over time, a level of indirection is required in order to make sure we have forward compatibility, that
		/// is, a name with which we could retrieve the information even if the fileds of the class change during different versions.
		/// The _actual_ serialization process consists on:
		/// 1 - constructing a SerializationInfo and StreamingContext
		/// 2 - calling GetObjectData(info, context);
		/// 3 - using a formatter to store 'info' on a binary array.
		/// </summary>
		/// <param name="info">
		/// A <see cref="SerializationInfo"/>
		/// </param>
		/// <param name="context">
		/// A <see cref="StreamingContext"/>
		/// </param>
		public virtual void GetObjectData
		(
			SerializationInfo	info,
			StreamingContext context
		)
		{
			for (Type t = this.GetType (); t != null; t = t.BaseType) {
				//Get all the fields from our serialized class (as defined by its FieldInfo info)
				var classFields = t.GetFields (BINDING_FLAGS | BindingFlags.DeclaredOnly);

				foreach(var classField in classFields){
					// Constants, delegates and [SkipSerialization] members are never written.
					if(IsSkippingMember(classField)){
						continue;
					}

					try{
						//Add the value to the serialized info structure
						SerializeValue(info, classField.Name, classField.GetValue(this));
					}catch(Exception e){
						Logger.E("Error occurred while serializing field {0}: {1}", classField.Name, e);
					}
				}
			}
		}

		/// <summary>
		/// Helper function that verifies that the field given is not a constant or a delegate, and that it
		/// (or the property it backs) does not contain a SkipSerialization attribute
		/// </summary>
		/// <returns><c>true</c>, if the class field is to be skipped, <c>false</c> otherwise.</returns>
		/// <param name="field">Field.</param>
		bool IsSkippingMember(FieldInfo field)
		{
			//Literal fields are constants. We do not write constants since they are defined already
			if(field.IsLiteral ||
			(field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition () == typeof(EventHandler<>)) ||
			typeof(Delegate).IsAssignableFrom(field.FieldType)){
				return true;
			}
			var type = field.DeclaringType;
			var member = (MemberInfo)field;
			// Auto-property backing fields are named "<Name>k__BackingField". The attribute sits
			// on the property, so it is looked up there.
			if(field.Name.EndsWith("k__BackingField")){
				var backingFieldname = field.Name.Replace("k__BackingField",string.Empty);
				backingFieldname = backingFieldname.Trim(new char[]{'<','>'});
				//Get property from the class
				var property = type.GetProperty(backingFieldname,BINDING_FLAGS);
				if(property != null){
					member = (MemberInfo)property;
				}else{
					Logger.E("Cound not find property {0} in class {1}", backingFieldname, type);
				}
			}
			//Check if the member contains the SkipSerializationAttribute
			var attr  = member.GetCustomAttributes(false);
			foreach(var a in attr) {
				if(a is SkipSerializationAttribute) {
					return true;
				}
			}		
			return false;
		}

		void SerializeValue (SerializationInfo info, string key, object value)
		{
			// Null fields are not written. On read they come back as missing and keep their
			// default.
			if (value != null) {
				var type = value.GetType ();
				//Special case if we are dealing with a dictionary
				if (type.IsGenericType && type.GetGenericTypeDefinition () == typeof(Dictionary<,>)) {
					if(type == typeof(Dictionary<string,object>)){
						// Dictionaries are stored as lists of key-value pairs. Nested
						// Dictionary<string,object> values are converted recursively.
						value = ConvertToList (value as Dictionary<string,object>);
					}else{
						var genericType = type.GetGenericArguments () [1];
						var method = typeof(FENRERENSerializableData).GetMethod ("ConvertToListGeneric", BindingFlags.Static | BindingFlags.NonPublic);
						var genericMethod = method.MakeGenericMethod(genericType);
						// Only the value type is passed, so non-object dictionaries are assumed to
						// have string keys.
						value = genericMethod.Invoke (this, new System.Object[]{value});
					}
					// The type is given explicitly so the stored list type matches what
					// DeserializeValue asks for.
					info.AddValue (key, value, value.GetType ());
				} else {
					info.AddValue (key, value);
				}
			}
		}

		void DeserializeValue(SerializationInfo info, FieldInfo field){
			object val = null;
			try{
				var type = field.FieldType;
				//Special case if we are dealing with a dictionary
				if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)){
					var valueType1 = type.GetGenericArguments()[0];
					var valueType2 = type.GetGenericArguments()[1];
					var valueType = typeof(KeyValuePair<,>).MakeGenericType(valueType1, valueType2);
					var typeParam = typeof(List<>).MakeGenericType(valueType);
					// Asks for the same List<KeyValuePair<,>> shape that SerializeValue wrote.
					val = info.GetValue(field.Name, typeParam);
					if(val != null){
						if(type == typeof(Dictionary<string,object>)){
							val = ConvertToDict(val as List<KeyValuePair<string,object>>);
						}else{
							var method = typeof(FENRERENSerializableData).GetMethod ("ConvertToDictGeneric", BindingFlags.Static | BindingFlags.NonPublic);
							var genericMethod = method.MakeGenericMethod(valueType2);
							val = genericMethod.Invoke (this, new System.Object[]{val});
						}
					}
				}else{
					val = info.GetValue(field.Name, field.FieldType);
				}
				field.SetValue(this, val);
			//Will happen on the first time we attempt to deserialize a class
			}catch(SerializationException){}
		}

		internal static List<KeyValuePair<string,object>> ConvertToList(Dictionary<string,object> dict){
			var list = new List<KeyValuePair<string,object>>();
			foreach(var kvp in dict) {
				if(kvp.Value != null && typeof(Dictionary<string,object>) == kvp.Value.GetType()){
					var nestedList = ConvertToList(kvp.Value as Dictionary<string,object>);
					var entry = new KeyValuePair<string,object>(kvp.Key, nestedList);
					list.Add(entry);
				}else{
					list.Add(kvp);
				}
			}
			return list;
		}

		internal static List<KeyValuePair<string,TValue>> ConvertToListGeneric<TValue>(Dictionary<string,TValue> dict){
			var list = new List<KeyValuePair<string,TValue>>();
			foreach(var kvp in dict) {
					list.Add(kvp);
			}
			return list;
		}
		
		internal static Dictionary<string,object> ConvertToDict(List<KeyValuePair<string,object>> list){
			var dict = new Dictionary<string,object>();
			if(list != null){
				foreach(var kvp in list) {
					// Only values whose exact type is List<KeyValuePair<string,object>> are turned
					// back into dictionaries. This mirrors ConvertToList.
					if(kvp.Value != null && typeof(List<KeyValuePair<string,object>>) == kvp.Value.GetType()){
						var nestedList = ConvertToDict(kvp.Value as List<KeyValuePair<string,object>>);
						dict[kvp.Key] = nestedList;
					}else{
						dict[kvp.Key] = kvp.Value;
					}
				}
			}
			return dict;
		}

		internal static Dictionary<string,TValue> ConvertToDictGeneric<TValue>(List<KeyValuePair<string,TValue>> list){
			var dict = new Dictionary<string,TValue>();
			if(list != null){
				foreach(var kvp in list) {
						// Duplicate keys in the list keep the last value.
						dict[kvp.Key] = kvp.Value;
				}
			}
			return dict;
		}
	}
}
