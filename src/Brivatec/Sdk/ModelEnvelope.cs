using System;
using System.Text;

namespace Brivatec.Sdk
{
	/// <summary>
	/// Wraps serialized model data with a header: the leading "Brivatec" bytes, envelope version,
	/// model type name and model version, then the payload.
	/// </summary>
	public class ModelEnvelope
	{
		public string ModelVersion;
		public Type ModelType;
		public byte[] Payload;

		/// <summary>
		/// True when the data had no envelope header; such envelopes carry version "0.0.0" and the
		/// caller-supplied default type.
		/// </summary>
		public bool IsLegacyData { get; private set; }

		private const byte _currentEnvelopeVersion = 0;

		private static readonly byte[] s_leadingBytes = Encoding.ASCII.GetBytes("Brivatec");

		// Header max size, 200 chars / bytes
		private const int _headerMaxSize = 200;

		public static byte[] Save(Type modelType, string version, byte[] data)
		{
			using (var builder = BrivatecMessageBuilder.Package(data.Length + _headerMaxSize))
			{
				//
				// envelope version 0
				//
				// envelope_header_+_version(byte)_+_type(string)_+_model_version(string)_+_payload(byte[])
				//
				for (int i = 0; i < s_leadingBytes.Length; i++)
					builder.Write(s_leadingBytes[i]);

				builder.Write(_currentEnvelopeVersion);
				// The full type name is stored so Load can resolve the type through
				// SdkTypeResolver.
				builder.Write(modelType.FullName);
				builder.Write(version);
				builder.Write(data);

				return builder.BuildCopy();
			}
		}

		public byte[] Save()
		{
			return Save(ModelType, ModelVersion, Payload);
		}

		public static ModelEnvelope Load(byte[] data, Type defaultType = null)
		{
			// Null input, or input too short to hold the header and envelope version, is never
			// parsed; it becomes a legacy envelope with that same payload.
			if (data == null || data.Length <= 13) return LoadLegacyData(data, defaultType);

			// Check for the existance of the leading header
			for (int i = 0; i < s_leadingBytes.Length; i++)
			{
				if (s_leadingBytes[i] != data[i + 5])
				{
					// No leading requirement, this is a load of plain data
					return LoadLegacyData(data, defaultType);
				}
			}

			var modelEnvelope = new ModelEnvelope();

			byte envelopeVersion = data[13];
			switch (envelopeVersion)
			{
				case _currentEnvelopeVersion:
				{
					var builder = new BrivatecMessageReader(data);

					// leading stuff
					for (int i = 0; i < s_leadingBytes.Length; i++)
						builder.ReadByte();

					byte readEnvelopeVersion = builder.ReadByte();

					string typeName = builder.ReadString();
					// Resolve may fail to find the type if it was renamed or moved, since only the
					// full name is stored.
					modelEnvelope.ModelType = SdkTypeResolver.Resolve(typeName);

					modelEnvelope.ModelVersion = builder.ReadString();
					modelEnvelope.Payload = builder.ReadBytesCopy();
					break;
				}

				default:
					// Data written by a newer envelope format is rejected rather than guessed at.
					throw new InvalidOperationException(string.Format("Unknown envelope version {0}", envelopeVersion));
			}

			return modelEnvelope;
		}
		
		public static ModelEnvelope LoadLegacyData(byte[] data, Type defaultType)
		{
			// Legacy data is assigned version "0.0.0" so migrations treat it as the oldest
			// version.
			return new ModelEnvelope()
			{
				ModelVersion = "0.0.0",
				Payload = data,
				ModelType = defaultType,
				IsLegacyData = true
			};
		}

		public override string ToString()
		{
			if (ModelType == null)
			{
				return "ModelEnvelope (empty)";
			}

			return "ModelEnvelope (" + ModelType.FullName + " version " + ModelVersion + ")";
		}
	}
}
