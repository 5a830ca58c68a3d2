using System;
using System.Collections.Generic;

namespace PubNubMessaging.Core
{
	/// <summary>
	/// Interface I json pluggable library.
	/// </summary>
    public interface IJsonPluggableLibrary
	{
		/// <summary>
		/// Determines whether this instance is array compatible the specified jsonString.
		/// </summary>
		/// <returns><c>true</c> if this instance is array compatible the specified jsonString; otherwise, <c>false</c>.</returns>
		/// <param name="jsonString">Json string.</param>
		bool IsArrayCompatible(string jsonString);

		/// <summary>
		/// Determines whether this instance is dictionary compatible the specified jsonString.
		/// </summary>
		/// <returns><c>true</c> if this instance is dictionary compatible the specified jsonString; otherwise, <c>false</c>.</returns>
		/// <param name="jsonString">Json string.</param>
		bool IsDictionaryCompatible(string jsonString);

		/// <summary>
		/// Serializes to json string.
		/// </summary>
		/// <returns>The to json string.</returns>
		/// <param name="objectToSerialize">Object to serialize.</param>
		string SerializeToJsonString(object objectToSerialize);

		/// <summary>
		/// Deserializes to list of object.
		/// </summary>
		/// <returns>The to list of object.</returns>
		/// <param name="jsonString">Json string.</param>
		List<object> DeserializeToListOfObject(string jsonString);

		/// <summary>
		/// Deserializes to object.
		/// </summary>
		/// <returns>The to object.</returns>
		/// <param name="jsonString">Json string.</param>
		object DeserializeToObject(string jsonString);

		/// <summary>
		/// Deserializes to dictionary of object.
		/// </summary>
		/// <returns>The to dictionary of object.</returns>
		/// <param name="jsonString">Json string.</param>
		Dictionary<string, object> DeserializeToDictionaryOfObject(string jsonString);
	}
}
