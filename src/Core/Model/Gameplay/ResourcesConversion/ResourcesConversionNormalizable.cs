/*
 * Tells normalization when the next conversion job finishes, through a lazily created singleton.
 * GetNextEvent returns a finish event for the earliest job due by the given time, or null when
 * there is no data or no job is due.
 */
using System;

using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.ResourcesConversion.Data;

namespace Assets.Core.Model.Gameplay.ResourcesConversion
{
    public class ResourcesConversionNormalizable : INormalizable
    {
        private static ResourcesConversionNormalizable _instance;
        
		private static readonly object SyncObj = new object();

		public static ResourcesConversionNormalizable Instance
		{
			get
			{
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test keeps two threads from both creating it.
                if ( _instance == null )
                {
					lock ( SyncObj )
                    {
                        if ( _instance == null )
                        {
                            _instance = new ResourcesConversionNormalizable();
                        }
					}
                }

                return _instance;
			}
		}
		
		public INEvent GetNextEvent( 
            UserEditGuard user, DateTime time )
		{
            if ( !user.ResourcesConversion.HasData )
            {
                return null;
            }

            ResourcesConversionJob eventJob = null;
            foreach ( ResourcesConversionJob job 
                in user.ResourcesConversion.CurrentJobs )
            {
                if ( !job.ConversionFinishTime.HasValue ||
                    job.ConversionFinishTime.Value > time )
                {
                    continue;
                }

                eventJob = job;
                // Narrowing time means a later job qualifies only if it finishes no later. For
                // example, finishes at 5 and 3 with time 10 give the job at 3. On a tie, the later
                // job in the list wins.
                time = job.ConversionFinishTime.Value;
            }

            if ( eventJob == null || 
                (!eventJob.ConversionFinishTime.HasValue || 
                 eventJob.ConversionFinishTime.Value > time) )
            {
                return null;
            }
            
            return new NEventResourcesConversionFinished( eventJob, time );
		}
	}
}
