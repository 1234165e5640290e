/*
 * Holds dragon feature settings, read as JSON from a sign-in parameter prefixed "ds:". The field
 * initializers are the values used when that parameter is absent, and the two lists then stay
 * null. The JSON names are single letters, and the serialized text must use them.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Login;
using Json;
using JetBrains.Annotations;

namespace Assets.Core.Model.Common.Settings
{
	public class DragonSettings
	{
		[JsonAttribute("e")]
		public bool Enabled;
		[JsonAttribute("v")]
		public bool ActiveAbilitiesLimitEnabled = true;
		[JsonAttribute("i")]
		public bool AbilityInstantEnabled;
		[JsonAttribute("b")]
		public int MaxActiveAbilitiesCount = 6;
		[JsonAttribute("d")]
		public int MaxActivationPerDay = 100;
		[JsonAttribute("m")]
		public int MaxActiveVipAbilitiesCount = 1;
		[JsonAttribute("u")]
		public int MaxHits = 6;
		[JsonAttribute("p")]
		public int MaxFightsPerDay = 100;
		[JsonAttribute("t")]
		public double HitsRefreshTimeInHours = 3;
		[JsonAttribute("a")]
		public double AbilityExpirationTimeInHours = 1;
		[JsonAttribute("y")]
		public double AbilityCancellationPerionInMinutes = 1;
		[JsonAttribute("g")]
		public double SlotOpenImprovementPrice = 10;
		[JsonAttribute("n")]
		public double MonsterMaxHealth = 100;
		[JsonAttribute("x")]
		public double MonsterLastHitPowerCoef = 0.75;
		[JsonAttribute("l")]
		public double RenamePrice = 50;
		[JsonAttribute("w")]
		public double HitsRefreshPrice = 300;
		[JsonAttribute("j")]
		public double DragonPointTournamentCoef = 0.2;
		[JsonAttribute("h")]
		public List<int> IgnoredAbilityTypeIds;
		[JsonAttribute("c")]
		public List<Hit> FirstFightHitListTemplate;

		[NotNull]
		public static DragonSettings Create([NotNull] SignInResultDto dto)
		{
			// Null entries are skipped, and only the first "ds:" entry is used.
			var serverDragonSetting = dto.SignInParameters.Find(p => p != null && p.StartsWith("ds:"));
			if (serverDragonSetting == null)
			{
				return new DragonSettings();
			}

			// Cuts at the first colon only, so colons inside the JSON are kept: "ds:{"e":true}"
			// leaves {"e":true}.
			var index = serverDragonSetting.IndexOf(':');
			var serverDragonSettingStr = serverDragonSetting.Substring(index + 1);
			return JsonMain.FromJsonStr<DragonSettings>(serverDragonSettingStr, false);
		}
	}
}
