/*
 * Lets gameplay code read the user's conversion data and change it. The read-only base requires
 * updatable game data and reads the job list, speed bonus and job durations from it. The derived
 * wrapper hands out job ids, creates the job list on first use, credits or takes back job output,
 * and rescales biochip finish times when the speed effect changes.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.ResourcesConversion.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.ResourcesConversion
{
	public abstract class ResourcesConversionWrapperReadOnly
	{
		public UserEvent ResourcesConversionJobChanged = 
			new UserEvent( "ResourcesConversionJob.ResourcesConversionJobChanged" );

		protected UserGameData GameData;
		protected NotificationsWrapper Notifications;
		protected ResourceWrapper Resources;
		protected EffectWrapper Effect;
		
		protected ResourcesConversionWrapperReadOnly( 
			User user, 
			ResourceWrapper resources, 
			NotificationsWrapper notifications,
			EffectWrapper effect )
		{
			this.GameData = user.GameData.MustBeUpdatable();		
			this.Notifications = notifications;
			this.Resources = resources;
			this.Effect = effect;
		}
		
		public bool HasData
		{
			get	
			{
				// CurrentJob, CurrentJobs and CurrentAcceleration dereference the data object
				// without checking it, so check this first.
				return GameData.ResourcesConversionData != null && 
					GameData.ResourcesConversionData.CurrentJobs != null;
			}
		}

		public ResourcesConversionJob CurrentJob
		{
			get
			{
				// Gives the first job in list order, or null when the list is missing or empty.
				return this.GameData.ResourcesConversionData.CurrentJobs != null 
					? this.GameData.ResourcesConversionData.CurrentJobs.FirstOrDefault() 
					: null;
			}
		}
		
		public List<ResourcesConversionJob> CurrentJobs
		{
			get
			{
				return GameData.ResourcesConversionData.CurrentJobs;
			}
		}

		public double CurrentAcceleration
		{
			get
			{
				return this.GameData.ResourcesConversionData.CurrentAcceleration;
			}
		}
		
		public TimeSpan GetJobDuration( Static.Data.ResourcesConversionJobType type )
		{
			return this.GetJobDuration( type, this.CurrentAcceleration );
		}
		
		public TimeSpan GetJobDuration( Static.Data.ResourcesConversionJobType type, double acceleration )
		{
			// A type without DurationHours counts as zero hours, which
			// StartResourceConversionJobCmd treats as an instant job.
			double tempDurationHours = type.DurationHours.HasValue ? type.DurationHours.Value : 0.0;
			long ticks = ConstructionData.GetConstructionTicks3( TimeSpan.FromHours( tempDurationHours ), acceleration );
			return TimeSpan.FromTicks( ticks );
		}
	}

	public class ResourcesConversionWrapper : ResourcesConversionWrapperReadOnly
	{
		public ResourcesConversionWrapper( 
			User user,
			ResourceWrapper resources,
			NotificationsWrapper notifications,
			EffectWrapper effects )
			: base( user, resources, notifications, effects )
		{
		}

		public long IncrementJobId()
		{
			// Post-increment: a counter at 7 returns 7 and is left at 8.
			return this.GameData.ResourcesConversionData.NextJobId++;
		}

		/// <summary>
		/// Returns true only when it had to create the empty list.
		/// </summary>
		public bool InitIfNeeded()
		{
			if ( this.GameData.ResourcesConversionData.CurrentJobs != null )
			{
				return false;
			}

			this.GameData.ResourcesConversionData.CurrentJobs = new List< ResourcesConversionJob >();
			
			return true;
		}
		
		public void FinishJob( ResourcesConversionJob job, bool instantJob )
		{
			this.Resources.Add( job.OutResources );
			this.Notifications.FinishConversionJob();
			
			// Instant jobs were never listed, so a job is removed only when it is the first listed
			// job of its output type, compared by reference.
			if ( !instantJob &&
				this.GameData.ResourcesConversionData.CurrentJobs.FirstOrDefault( j => j.OutResourceTypeId == job.OutResourceTypeId ) == job )
			{
				this.GameData.ResourcesConversionData.CurrentJobs.Remove( job );
			}
		}

		public void UndoJob( ResourcesConversionJob job )
		{
			// Only the output is taken back; the caller restores the input, as the start command's
			// Undo does.
			this.Resources.Substract( job.OutResources );
		}
		
		/// <summary>
		/// Rescales the remaining time of every timed biochip job, the only kind the bonus shortens at
		/// its start, when the biochip speed effect changes. Does nothing while the feature is off or
		/// the bonus is unchanged.
		/// </summary>
		public void UpdateJobsAcceleration( DateTime time )
		{
			if ( !AppModel.Settings.Features.Dragon.Enabled )
			{
				return;	
			}
			
			double oldAcceleration = this.GameData.ResourcesConversionData.CurrentAcceleration;
			double newAcceleration = this.Effect.GetPowerEffect( EffectTypeId.DragonBiochipConversionSpeed );

			if ( newAcceleration == oldAcceleration )
			{
				return;
			}

			// Example: a bonus change from 20 to 50 gives coefficients 1.2 and 1.5 and koef 1.25,
			// so a job 10 hours from finishing moves to 8 hours.
			double oldCoef = (100 + oldAcceleration) / 100.0;
			double newCoef = (100 + newAcceleration) / 100.0;
			double koef = newCoef / oldCoef;
			
			foreach ( ResourcesConversionJob currentJob in this.GameData.ResourcesConversionData.CurrentJobs ?? new List< ResourcesConversionJob >() )
			{
				// Only biochip jobs got the bonus when they started, so only their remaining time
				// is rescaled.
				if ( !currentJob.ConversionFinishTime.HasValue || currentJob.OutResourceTypeId != ResourceTypeId.Biochips )
				{
					continue;
				}

				DateTime tempSourceTime = currentJob.ConversionFinishTime.Value;
				DateTime tempTargetTime = time.AddTicks( (long)(( tempSourceTime.Ticks - time.Ticks ) * ( 1 / koef )) );
				currentJob.ConversionFinishTime = Normalizer.NormalizeTime(tempTargetTime);
			}
			
			// Stored after the loop, so the next change is scaled against the bonus the jobs now
			// reflect.
			this.GameData.ResourcesConversionData.CurrentAcceleration = newAcceleration;
		}
	}
}
