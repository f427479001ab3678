using System;
using System.Collections.Generic;
using Brivatec.Sdk.Iap;

namespace Brivatec.Sdk
{
	// Base class, all models that get saved need to derive from this.
	public abstract class Model
	{
		/// <summary>
		/// Zero means unassigned; ModelManager assigns a new id from the primary model on
		/// registration.
		/// </summary>
		public long RefId;

		/// <summary>
		/// Override to expose nested models so they get registered and receive RefIds.
		/// </summary>
		public virtual Model[] GetModels()
		{
			return new Model[0];
		}

		/// <summary>
		/// Override to expose refs to models saved separately; null entries are ignored.
		/// </summary>
		public virtual ModelRef[] GetDynamicRefs()
		{
			return new ModelRef[0];
		}
	}

	public class ModelRef
	{
		public long RefId;

		protected Model _object;

		public ModelRef()
		{
		}

		public ModelRef(Model obj)
		{
			// The model must already have its RefId, since the ref copies it here and Attach
			// checks it later.
			RefId = obj.RefId;
			_object = obj;
		}

		public void Attach(Model obj)
		{
			// Guards against attaching a model loaded for a different ref.
			if (obj.RefId != RefId)
				throw new Exception("Mismatching RefId");

			_object = obj;
		}

		public Model GetObject()
		{
			return _object;
		}
	}

	// Base class for models that can be saved, this needs to be subclassed
	// by each game
	public class PrimaryModel : Model
	{
		/// <summary>
		/// Holds the last RefId handed out; it is saved with the primary model so ids stay unique
		/// across loads.
		/// </summary>
		public long RunningRefId = 0;

		// Control commands received ont the shared model bus
		// So we execute them once.
		public Dictionary<Guid, long> HighestExecutedSharedCommand = new Dictionary<Guid, long>();
	}

	public abstract class ModelCommand
	{
		public abstract void Execute(ModelCommandContext context);

		/// <summary>
		/// Override to list refs the command uses; they are attached to live models before Execute.
		/// </summary>
		public virtual ModelRef[] GetModelRefs()
		{
			return new ModelRef[0];
		}
	}
}
