/*
 * Starts a conversion job and predicts its result locally before the server answers. Validate
 * checks the type, running jobs, scale factor, affordability and storage limit, and keeps the
 * type, the instant flag and the amounts in fields. PreEdit spends the input and either credits an
 * instant job at once or queues a timed one. Edit reconciles with the server's price and job, and
 * Undo reverses PreEdit.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Gameplay.ResourcesConversion.Data;

using Json;

namespace Assets.Core.Model.Gameplay.ResourcesConversion
{
	public class StartResourceConversionJobCmd 
		: UserEditCmd< StartResourceConversionJobCmd.Input, StartResourceConversionJobCmd.Output >
	{
		private ResourcesConversionJob _job;
		private ResourcesConversionJobType _jobType;
		private Resources _inResources;
		private Resources _outResources;
		private bool _instantJob;

		public StartResourceConversionJobCmd( int typeId, int scaleFactor )
		{
			this.Init( 
				"StartConversionJob", 
				new Input
				{
					TypeId = typeId,
					ScaleFactor = scaleFactor,
				} );
		}

		protected override void Validate( 
			UserReadGuard user,  Input input )
		{
			_jobType = StaticData.Current.ResourcesConversionData.GetType( input.TypeId );
			if ( _jobType == null )
			{
				throw new ClientLogicException( 
					ErrorCode.ResourcesConversion_TypeNotFound, 
					"Conversion type not found" );
			}
			
			// A missing or zero duration means instant: the job is finished in PreEdit and never
			// listed.
			_instantJob = !_jobType.DurationHours.HasValue || _jobType.DurationHours.Value == 0.0;
			
			var jobs = user.ResourcesConversion.CurrentJobs;
			// Only one timed job per output resource type may run; instant jobs skip this check.
			if ( !_instantJob && jobs != null &&
				jobs.Any( x => x.OutResourceTypeId == _jobType.OutResourceTypeId ) )
			{
				throw new ClientLogicException( 
					ErrorCode.ResourcesConversion_JobAlreadyInProgress, 
					"Another job is already in progress" );
			}

			if ( _instantJob && input.ScaleFactor < 1 )
			{
				throw new ClientLogicException(
					ErrorCode.ResourcesConversion_InvalidScaleFactor, 
					"Invalid scale factor for instant job" );
			}

			_inResources = _jobType.InResources;
			_outResources = _jobType.OutResources;
			// Only instant jobs are scaled, so a timed job uses the base amounts whatever
			// ScaleFactor was sent; a factor of 3 triples both input and output.
			if ( _instantJob && input.ScaleFactor > 1 )
			{
				_inResources = Resources.Scale( _inResources, input.ScaleFactor );
				_outResources = Resources.Scale( _outResources, input.ScaleFactor );
			}

			if ( !user.Resources.IsEnough( _inResources ) )
			{
				throw new ClientLogicException( 
					ErrorCode.Generic_NotEnoughResources, 
					"Not enough resources to start given connection" );
			}

			Resources limit = 
				NEventBase.CalculateSectorResources( 
					user, user.Normalization.Time, false ).Limit;
			
			var toAdd = user.Resources.Raw.Clone();
			// Only an instant type can find a running job here, because a timed type with one was
			// rejected above. That job's pending output is counted into the projected storage with
			// this conversion's net change.
			var oldJob = jobs?.FirstOrDefault( j => j.OutResourceTypeId == this._jobType.OutResourceTypeId );
			
			if ( oldJob != null )
			{
				toAdd.Add( oldJob.OutResources );
			}
			toAdd.Add( _outResources );
			toAdd.Substract( _inResources );
			if ( !limit.CanSubstract( toAdd ) )
			{
				throw new ClientLogicException( 
					ErrorCode.ResourcesConversion_StorageLimitWillBeExceeded, 
					"Storage limit will be exceeded after conversion" );
			}
		}

		protected override void PreEdit( 
			UserEditGuard user, Input input )
		{
			user.Resources.Substract( _inResources );

			this._job = 
				new ResourcesConversionJob
				{ 
					TypeId = _jobType.Id,
					InResources = _inResources,
					OutResources = _outResources,
					OutResourceTypeId = _jobType.OutResourceTypeId
				};
				
			if( _instantJob )
			{
				user.ResourcesConversion.FinishJob( _job, instantJob: true );
			}
			else
			{
				TimeSpan tempDuration = TimeSpan.FromHours( _jobType.DurationHours.Value );
				// Only biochip jobs get the speed effect, through GetJobDuration; other timed jobs
				// use the raw hours.
				if ( _jobType.OutResourceTypeId == ResourceTypeId.Biochips )
				{
					double tempSpeedModifier = user.Effect.GetPowerEffect( EffectTypeId.DragonBiochipConversionSpeed );
					tempDuration = user.ResourcesConversion.GetJobDuration( _jobType, tempSpeedModifier );
				}

				_job.Id = user.ResourcesConversion.IncrementJobId();
				_job.ConversionStartTime = user.Normalization.Time;
				_job.ConversionFinishTime = user.Normalization.Time.Add( tempDuration );
	
				// Creates the list if the user has none yet, so the Add below has a list to add
				// to.
				user.ResourcesConversion.InitIfNeeded();
				user.ResourcesConversion.CurrentJobs.Add( _job );
			}
			
			user.ResourcesConversion.ResourcesConversionJobChanged.Enqueue();
		}

		protected override void Edit( 
			UserEditGuard user, Input input, Output output )
		{
			// The local charge is corrected by adding back the predicted input minus the server's
			// price, e.g. 100 predicted and 80 charged gives back 20.
			if ( this._inResources.NotEquals( output.Price ) )
			{
				user.Resources.Add( _inResources.Substract( output.Price ) );
			}

			if ( !this._instantJob )
			{
				// The local job takes the server's id and times, and the notification uses the
				// server's finish time, which must be set.
				this._job.Update( user, output.Job );
				AppModel.LocalNotifications.ScheduleResourcesConversion( 
					output.Job.ConversionFinishTime.Value );
			}
		}

		protected override bool Undo( 
			UserEditGuard user, Input input )
		{
			user.Resources.Add( _inResources );
			
			if ( _instantJob )
			{
				user.ResourcesConversion.UndoJob( _job );
			}
			else
			{
				// Removed by reference, so exactly the job PreEdit added is taken out.
				user.ResourcesConversion.CurrentJobs.Remove( _job );
			}
			
			user.ResourcesConversion.ResourcesConversionJobChanged.Enqueue();

			return false;
		}

		public class Input
		{
			[Json( "i" )]
			public int TypeId;

			[Json( "f" )]
			public int ScaleFactor = 1;
		}

		public class Output
		{
			[Json( "j" )]
			public ResourcesConversionJob Job;

			[Json( "p" )]
			public Resources Price;
		}
	}
}
