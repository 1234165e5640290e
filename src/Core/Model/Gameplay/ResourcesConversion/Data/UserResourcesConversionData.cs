/*
 * Per-user conversion state synced from the server: the next job id to hand out, the current speed
 * bonus, and the running jobs. Update takes both scalars from the newer copy and reconciles the
 * job list by Id through UpdateAll.
 */
using System.Collections.Generic;

using Json;

namespace Assets.Core.Model.Gameplay.ResourcesConversion.Data
{
    public class UserResourcesConversionData : IUpdatable< UserResourcesConversionData >
    {
        [Json( "i" )] 
        public long NextJobId;
        
        [Json( "a" )] 
        public double CurrentAcceleration;
        
        [Json( "j" )] 
        public List< ResourcesConversionJob > CurrentJobs;

        public void Update( UserEditGuard user, UserResourcesConversionData other )
        {
            this.NextJobId = other.NextJobId;
            this.CurrentAcceleration = other.CurrentAcceleration;
            UpdatableUtils.UpdateAll(
                user, 
                ref this.CurrentJobs,
                other.CurrentJobs, 
                ( t, o ) => t.Id == o.Id,
                ( u, j ) => u.ResourcesConversion.ResourcesConversionJobChanged.Enqueue(),
                ( u, j ) => u.ResourcesConversion.ResourcesConversionJobChanged.Enqueue() );
        }

        public int CalcHash()
        {
            int hash = this.NextJobId.GetHashCode();
            hash = ( hash * 397 ) ^ this.CurrentAcceleration.GetHashCode();
            // A null list contributes 0; otherwise each job's own CalcHash feeds the list hash.
            hash = ( hash * 397 ) ^ ( this.CurrentJobs == null ? 0 : this.CurrentJobs.CalcHash( i => i.CalcHash() ) );
            return hash;
        }
    }
}
