/*
 * Checks that a string property tells its listeners only of a real change and ignores a set made
 * from inside its own listener, and that numbers are shortened to thousands once they reach the
 * given range, with the "K" suffix added to the English localizer on the main loop.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Views.Base.Common;
using Game.Tests.Views;
using Xunit;

namespace Game.Tests.ViewModel
{
    /// <summary>
    /// The rules the shown values rest on: a property tells its listeners of a real change only,
    /// and large numbers are shortened from the given range on.
    /// </summary>
    public class PropertyTests
    {
        [Fact]
        public void Set_NotifiesOnlyARealChange_AndIgnoresASetFromItsOwnListener()
        {
            var status = new StringProperty("Starting");
            var seen = new List<string>();
            // The listener records the value, then tries to set "echo".
            status.OnChange += () => { seen.Add(status.Value); status.Set("echo"); };

            Assert.False(status.Set("Starting"));
            Assert.True(status.Set("Signed in"));

            // One entry only, and the value below stays "Signed in", so the listener's "echo" set
            // neither applied nor notified.
            Assert.Equal(new[] { "Signed in" }, seen);
            Assert.Equal("Signed in", status.Value);
        }

        /// <summary>
        /// 9999 stays plain because it is below its range of 10000, while 12345 reaches it and
        /// shows as "12.3K".
        /// </summary>
        [Theory]
        [InlineData(999, 1000, "999")]
        [InlineData(1000, 1000, "1K")]
        [InlineData(-1500, 1000, "-1.5K")]
        [InlineData(9999, 10000, "9999")]
        [InlineData(12345, 10000, "12.3K")]
        public void FormatNumber_ShortensToThousandsFromTheRangeOn(double count, int range, string shown)
        {
            string text = null;
            MainLoop.Run(() =>
            {
                // The localizer must be set up before the suffix string is appended to it.
                BindingTests.InitLocalizer();
                ((LocalizerWrapper)Localizer.Instance).AppendStrings(new Dictionary<string, string> { { "command-shortening-thousand", "K" } });
                text = FormatHelper.FormatNumber(count, range);
            });

            Assert.Equal(shown, text);
        }
    }
}
