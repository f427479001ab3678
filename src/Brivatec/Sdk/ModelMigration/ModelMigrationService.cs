using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;



namespace Brivatec.Sdk.ModelMigration
{
	/// <summary>
	/// Upgrades envelopes of registered model types by chaining migrations, each keyed by a source
	/// version, until the data reaches the newest version any migration targets.
	/// </summary>
	public class ModelMigrationService : IModelMigrationService
	{
		public IModelMigrationContext ModelMigrationContext { get; private set; }

		/// <summary>
		/// Finds every concrete IModelMigration in the type's assembly whose generic interface
		/// argument is this type, then indexes them by source version. Throws if two migrations
		/// claim the same source, or a source is not older than its target.
		/// </summary>
		private static void ScanMigrationsForType(Type type, ILoggingService log)
		{
			if (log != null) log.Info(() => $"Scanning migration classes for {type.FullName}");

			HashSet<Type> migrations = new HashSet<Type>();
			Type[] types = type.Assembly.GetTypes();
			for (int i = 0; i < types.Length; ++i)
			{
				Type t = types[i];
				if (t.IsInterface) continue;
				if (t.IsAbstract) continue;
				if (!typeof (IModelMigration).IsAssignableFrom(t)) continue;
				foreach (var iface in t.GetInterfaces())
				{
					if (!iface.IsGenericType) continue;
					if (typeof (IModelMigration<>).IsAssignableFrom(iface)) continue; 
					var svType = iface.GetGenericArguments()[0];
					if (svType != type) continue;
					migrations.Add(t);
					break;
				}
			}

			// Registered before the loop, so the type counts as scanned from this point on.
			var migrationsByVersion = new Dictionary<Version, Type>();

			s_migrationsByTypeAndVersion[type] = migrationsByVersion;
			// Stays 0.0.0 when no migration exists for the type, so that becomes its current
			// version.
			Version latestVersion = new Version(0, 0, 0);
			foreach (var migrationType in migrations)
			{
				// Migration classes need a public parameterless constructor; the instance is only
				// read for its version metadata here.
				var migrationInstance = (IModelMigration) Activator.CreateInstance(migrationType);

				HashSet<Version> knownVersions;
				if (!s_knownDataVersionsOfTypes.TryGetValue(type, out knownVersions))
				{
					knownVersions = new HashSet<Version>();
					s_knownDataVersionsOfTypes[type] = knownVersions;
				}
				
				// Each source version maps to exactly one migration. For example, a migration from
				// 1.0.0 and 1.1.0 to 2.0.0 adds two keys that both point to the same class.
				foreach (var version in migrationInstance.MigratesFrom)
				{
					if (migrationsByVersion.ContainsKey(version))
					{
						throw new InvalidOperationException("Multiple migrations define migration from " + version);
					}

					if (version == migrationInstance.MigratesTo)
					{
						throw new InvalidOperationException("Migration " + migrationType.FullName + " defines version " + version + " as both source and target");
					}
					
					if (version > migrationInstance.MigratesTo)
					{
						throw new InvalidOperationException("Migration " + migrationType.FullName + " defines migration from " + version + " to " + migrationInstance.MigratesTo + ". Migrations must always result in newer version.");
					}	
					
					// Known versions collect both sources and targets, so data already at a target
					// version still passes the path check in MigrateIfNeeded.
					knownVersions.Add(migrationInstance.MigratesTo);
					foreach (var v in migrationInstance.MigratesFrom)
					{
						knownVersions.Add(v);
					}

					migrationsByVersion[version] = migrationType;
				}

				var sourceVersions = string.Join(", ", migrationInstance.MigratesFrom.Select(v => v.ToString()).ToArray());
				if (log != null) log.Info(() => $"Found migration {migrationType.FullName} for {type.FullName} from ({sourceVersions}) to {migrationInstance.MigratesTo}");
				// The current version is the highest target across all migrations, not the end of
				// any particular chain.
				if (latestVersion < migrationInstance.MigratesTo) latestVersion = migrationInstance.MigratesTo;
			}

			s_currentDataVersionsByType[type] = latestVersion;
		}

		/// <summary>
		/// Shared by all service instances and guarded by locking this dictionary; each type is
		/// scanned at most once per process.
		/// </summary>
		private static Dictionary<Type, Dictionary<Version, Type>> s_migrationsByTypeAndVersion = new Dictionary<Type, Dictionary<Version, Type>>();
		private static Dictionary<Type, HashSet<Version>> s_knownDataVersionsOfTypes = new Dictionary<Type, HashSet<Version>>();
		
		private bool _initialized;
		private List<Type> _supportedModelTypes = new List<Type>();
		private static Dictionary<Type, Version> s_currentDataVersionsByType = new Dictionary<Type, Version>();
		
		public ModelMigrationService(IModelMigrationContext modelMigrationContext)
		{
			if (modelMigrationContext == null)
			{
				throw new ArgumentNullException(nameof(modelMigrationContext));
			}

			ModelMigrationContext = modelMigrationContext;
		}

		/// <summary>
		/// Only types registered through WithModel or WithSharedModel are migrated; envelopes of
		/// other types are left untouched.
		/// </summary>
		public ModelMigrationService WithModel<T>()
			where T : Model
		{
			_supportedModelTypes.Add(typeof(T));
			return this;
		}
		
		public ModelMigrationService WithSharedModel<T>()
			where T : SharedModel
		{
			_supportedModelTypes.Add(typeof(T));
			return this;
		}

		static Regex s_twoPartVersionRegex = new Regex(@"^(\d+)\.(\d+)");
		static Regex s_threePartVersionRegex = new Regex(@"^(\d+)\.(\d+)\.(\d+)");
		
		static string GetPrintableDataVersionList(Type type)
		{
			HashSet<Version> knownDataVersions;
			if (!s_knownDataVersionsOfTypes.TryGetValue(type, out knownDataVersions))
			{
				return string.Empty;
			}
			
			return string.Join(", ", knownDataVersions.OrderBy(v => v).Select(v => v.ToString()).ToArray());
		}


		/// <summary>
		/// Scans each registered type once for this instance. Types already scanned by another
		/// instance are skipped, apart from logging.
		/// </summary>
		void Initialize()
		{
			if (_initialized) return;

			for (int i = 0; i < _supportedModelTypes.Count; ++i)
			{
				var type = _supportedModelTypes[i];
				lock (s_migrationsByTypeAndVersion)
				{
					if (s_migrationsByTypeAndVersion.ContainsKey(type))
					{
						continue;
					}

					ScanMigrationsForType(type, ModelMigrationContext.LoggingService);

					var latestVersion = s_currentDataVersionsByType[type];
					ModelMigrationContext.LoggingService.Info(() => $"Latest version of {type.FullName} is {latestVersion}, all known versions are: {GetPrintableDataVersionList(type)}");
				}
			}
			
			_initialized = true;
		}

		/// <summary>
		/// Scans lazily if needed. Returns null only if the type has no entry after scanning.
		/// </summary>
		public static Version GetCurrentModelVersion(Type type, ILoggingService log)
		{
			lock (s_migrationsByTypeAndVersion)
			{
				if (!s_migrationsByTypeAndVersion.ContainsKey(type))
				{
					ScanMigrationsForType(type, log);
				}
			}

			Version ret;
			if (s_currentDataVersionsByType.TryGetValue(type, out ret))
			{
				return ret;
			}

			return null;
		}

		/// <summary>
		/// Only leading digits are parsed, so "1.2.3-beta" becomes 1.2.3 and "1.2" becomes 1.2.0.
		/// The three-part pattern is tried first so the third part isn't dropped.
		/// </summary>
		public static Version StringToVersion(string versionString)
		{
			var match = s_threePartVersionRegex.Match(versionString);

			if (match.Success)
			{
				return new Version(Convert.ToInt32(match.Groups[1].Value), Convert.ToInt32(match.Groups[2].Value), Convert.ToInt32(match.Groups[3].Value));
			}
			
			match = s_twoPartVersionRegex.Match(versionString);

			if (match.Success)
			{
				return new Version(Convert.ToInt32(match.Groups[1].Value), Convert.ToInt32(match.Groups[2].Value), 0);
			}

			throw new InvalidOperationException("Model migration service received invalid version '" + versionString + "'");
		}

		/// <summary>
		/// Returns true when the payload was rewritten and the envelope's version was set to the
		/// current version. Returns false when the type isn't registered or the data is already
		/// current.
		/// </summary>
		public bool MigrateIfNeeded(ModelEnvelope envelope)
		{
			if (ModelMigrationContext.Serializer == null)
			{
				throw new InvalidOperationException("Serializer in ModelMigrationContext must be assigned before attempting any migrations.");
			}

			if (envelope.ModelType == null)
			{
				throw new InvalidOperationException("ModelEnvelope.ModelType is null");
			}
			
			if (!_supportedModelTypes.Contains(envelope.ModelType))
			{
				ModelMigrationContext.LoggingService.Trace(() => "Game does not define model type " + envelope.ModelType.FullName + " as migratable - ignoring");
				return false;
			}

			Initialize();

			var currentModelVersion = GetCurrentModelVersion(envelope.ModelType, ModelMigrationContext.LoggingService);
			var dataVersion = StringToVersion(envelope.ModelVersion);
			// Data from a newer release than any known migration target cannot be downgraded.
			if (dataVersion > currentModelVersion)
			{
				throw new InvalidOperationException("Trying to migrate " + envelope + " yet newest known version is " + currentModelVersion);
			}

			ModelMigrationContext.LoggingService.Trace(() => "Checking for migrations for data " + envelope + ". Current version " + currentModelVersion);

			if (dataVersion == currentModelVersion)
			{
				ModelMigrationContext.LoggingService.Trace(() => "Up to date");
				return false;
			}


			var migratedOnce = new HashSet<Type>();
			Dictionary<Version, Type> migrationsForType;
			if (!s_migrationsByTypeAndVersion.TryGetValue(envelope.ModelType, out migrationsForType) || migrationsForType.Count == 0)
				throw new InvalidOperationException("No migrations for type " + envelope.ModelType.FullName + " defined");
			
			// Rejects versions that no migration mentions, so a chain never starts from an unknown
			// point.
			if (!s_knownDataVersionsOfTypes[envelope.ModelType].Contains(dataVersion))
			{
				throw new InvalidOperationException(
					"Incoming data has type " + envelope.ModelType.FullName + " and version " + envelope.ModelVersion +
					" which is outside defined migration path. Known data versions for the type are: " +
					GetPrintableDataVersionList(envelope.ModelType));
			}

			do
			{
				Type currentMigrationType = null;
				// A gap in the chain ends the loop, because no migration starts at the reached
				// version.
				if (!migrationsForType.TryGetValue(dataVersion, out currentMigrationType))
				{
					ModelMigrationContext.LoggingService.Trace(() =>
						"The current model version is " + currentModelVersion + " but there are migrations only up to " +
						dataVersion + ". Stopping here.");
					break;
				}

				var currentMigrationInstance = (IModelMigration) Activator.CreateInstance(currentMigrationType);

				// Stops a cycle of migrations from looping forever.
				if (migratedOnce.Contains(currentMigrationType))
				{
					throw new InvalidOperationException("Migration " + currentMigrationType.FullName + " encountered twice on the migration path");
				}
				
				ModelMigrationContext.LoggingService.Debug(() => "Migrating from " + envelope.ModelVersion + " to " + currentMigrationInstance.MigratesTo + " using " + currentMigrationType.FullName);
				
				// The payload is replaced before the version advances, so each step sees the
				// output of the step before it.
				envelope.Payload = currentMigrationInstance.Migrate(envelope.Payload, ModelMigrationContext);

				dataVersion = currentMigrationInstance.MigratesTo;
				migratedOnce.Add(currentMigrationType);
			} while (dataVersion != currentModelVersion);

			// The version reached, which is below the current one when the chain has a gap.
			envelope.ModelVersion = dataVersion.ToString();
			return true;
		}
	}
}
