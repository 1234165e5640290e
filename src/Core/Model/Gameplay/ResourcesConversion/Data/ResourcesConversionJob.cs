/*
 * Server-synced record of one conversion job. Update copies every field from a fresher copy and
 * replaces the resource references instead of merging them. CalcHash folds the same fields into
 * one int so two states can be compared cheaply.
 */
using System;

using Assets.Core.Model.Gameplay.Common;

using Json;

namespace Assets.Core.Model.Gameplay.ResourcesConversion.Data
{
	public class ResourcesConversionJob : IUpdatable< ResourcesConversionJob >
	{
		[Json( "i" )]
		public long Id;
		
		[Json( "t" )] 
		public int TypeId;

		[Json( "s" )] 
		public DateTime? ConversionStartTime;

		[Json( "f" )] 
		public DateTime? ConversionFinishTime;

		[Json( "c" )] 
		public Resources InResources;

		[Json( "o" )] 
		public Resources OutResources;

		[Json( "r" )] 
		public ResourceTypeId? OutResourceTypeId;

		/// <summary>
		/// Id is overwritten too, so callers must pair jobs by Id before calling, as
		/// UserResourcesConversionData does.
		/// </summary>
		public void Update( UserEditGuard user, ResourcesConversionJob other )
		{
			this.Id = other.Id;
			this.TypeId = other.TypeId;
			this.ConversionStartTime = other.ConversionStartTime;
			this.ConversionFinishTime = other.ConversionFinishTime;
			this.InResources = other.InResources;
			this.OutResources = other.OutResources;
			this.OutResourceTypeId = other.OutResourceTypeId;
		}

		public int CalcHash()
		{
			// Each step multiplies by 397 and XORs in the next field, so field order changes the
			// result; null or valueless fields add 0, and overflow wraps because the arithmetic is
			// unchecked by default.
			int hash = this.Id.GetHashCode();
			hash = ( hash * 397 ) ^ this.TypeId;
			hash = ( hash * 397 ) ^ ( this.ConversionStartTime.HasValue ? this.ConversionStartTime.GetHashCode() : 0 );
			hash = ( hash * 397 ) ^ ( this.ConversionFinishTime.HasValue ? this.ConversionFinishTime.GetHashCode() : 0 );
			hash = ( hash * 397 ) ^ ( this.InResources == null ? 0 : this.InResources.GetHashCode() );
			hash = ( hash * 397 ) ^ ( this.OutResources == null ? 0 : this.OutResources.GetHashCode() );
			hash = ( hash * 397 ) ^ ( this.OutResourceTypeId.HasValue ? this.OutResourceTypeId.Value.GetHashCode() : 0 );
			return hash;
		}
	}
}
