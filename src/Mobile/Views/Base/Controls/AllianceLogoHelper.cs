/*
 * Turns range lists set in the inspector into flat id arrays for alliance emblem backgrounds,
 * colours, flags and icons. It then gives itself to a CreateAllianceContext as the emblem data
 * provider when bound.
 */
using System;
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls
{
    public class AllianceLogoHelper : Binding, IAllianceEmblemDataProvider
    {
        /// <summary>
        /// Each array is read as inclusive start and end pairs. A trailing unpaired value stands
        /// for a single id.
        /// </summary>
        public Int32[] Backgrounds;
        public Int32[] BackgroundMasks;
        public Int32[] Colors;
        public Int32[] Flags;
        public Int32[] Icons;
        public Int32[] BackgroundIds { get; private set; }
        public Int32[] ColorIds { get; private set; }
        public Int32[] FlagsIds { get; private set; }
        public Int32[] LogoIds { get; private set; }

        private CreateAllianceContext _context;
        /// <summary>
        /// The set of background ids that have a mask. It stays null until OnAwake runs.
        /// </summary>
        private HashSet<Int32> _hashMask;    

        protected override void OnAwake()
        {
            base.OnAwake();
            _hashMask = new HashSet<Int32>(ConvertRangesToData(BackgroundMasks));
            BackgroundIds = ConvertRangesToData(Backgrounds);
            ColorIds = ConvertRangesToData(Colors);
            LogoIds = ConvertRangesToData(Icons);
            FlagsIds = ConvertRangesToData(Flags);
        }

        /// <summary>
        /// FillData gets this object as its data provider. If the found inner context is not a
        /// CreateAllianceContext, nothing is filled.
        /// </summary>
        protected override void Bind()
        {
            var context = GetContext(Path);
            _context = context.FindInnerContext(Path, this) as CreateAllianceContext;
            if (_context == null)
            {
                return;
            }
            _context.FillData(this);
        }

        protected override void Unbind()
        {
            _context = null;
        }

        /// <summary>
        /// The first pass counts ids and the second pass writes them out. Example: [1,3,7] gives 3
        /// + 1 = 4 slots, holding [1,2,3,7]. A pair such as [5,3] gives a negative count, so each
        /// pair needs start no greater than end.
        /// </summary>
        private int[] ConvertRangesToData(int[] ranges)
        {
            var length = 0;
            for (var i = 0; i < ranges.Length; i += 2)
            {
                var start = ranges[i];
                var endInd = i + 1;
                var end = endInd < ranges.Length ? ranges[endInd] : start;
                var result = end - start;
                result++;
                length += result;
            }
            var ind = 0;
            var bgsIds = new int[length];
            for (var i = 0; i < ranges.Length; i += 2)
            {
                var start = ranges[i];
                var endInd = i + 1;
                var end = endInd < ranges.Length ? ranges[endInd] : start;
                for (var j = start; j <= end; j++)
                {
                    bgsIds[ind] = j;
                    ind++;
                }
            }
            return bgsIds;
        }

        public Boolean IsBackgroundHasMask(Int32 backgroundId)
        {
            // Returns false before OnAwake has built the mask set.
            return _hashMask != null && _hashMask.Contains(backgroundId);
        }
    }
}
