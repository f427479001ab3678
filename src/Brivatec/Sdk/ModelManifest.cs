using System;
using System.Collections.Generic;
using Brivatec.Sdk.Iap;
using Brivatec.Sdk.ModelMigration;
using Brivatec.Sdk.Serializers;
using UnityEngine;
using ContentLoad = Brivatec.Sdk.ContentLoad;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace Brivatec.Sdk
{
	// Content managment

	public class ContentDefinition
	{
		public string Type;
		/// <summary>
		/// The default deserializer returns the raw bytes unchanged.
		/// </summary>
		public Func<byte[], IContentManager, object> Deserialize = (data, ContentManager) => data;
		public ContentLoad Load;
	}

	// Support

	public class SupportViewDefinition
	{
		public string Name;
		/// <summary>
		/// Produces a serialized view of the primary model for support tools.
		/// </summary>
		public Func<IContentManager, PrimaryModel, byte[]> GetView;
	}

	public class SupportSearchIndexDefinition
	{
		/// <summary>
		/// Returns name/value pairs used to index a player's primary model for support search.
		/// </summary>
		public Func<PrimaryModel, Dictionary<string, string>> GetParameters; 
	}
}
