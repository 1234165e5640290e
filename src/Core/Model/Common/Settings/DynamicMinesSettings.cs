/*
 * Exposes dynamic mine settings from sign-in data: an on/off flag from a parameter, plus a
 * configuration object and resource coefficients stored as given, either of which may be null.
 * When the configuration is missing, the getters fall back to -1 for the mining delay and 0 for
 * the limit and the timeout. Missing coefficients give null.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Locations.DynamicMines;
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
	public class DynamicMinesSettings
	{
		private readonly DynamicMinesConfiguration _configuration;
		private readonly Resources _dynamicMinesResourcesCoeffs;

		public readonly bool Enabled;

		public DynamicMinesSettings(SignInResultDto dto)
		{
			Enabled = dto.SignInParameters.Contains("dynamic_mines");
			_configuration = dto.DynamicMinesConfiguration;
			_dynamicMinesResourcesCoeffs = dto.DynamicMineResourcesCoeff;
		}

		public double GetMiningDelayHours()
		{
			if (_configuration == null)
			{
				return -1;
			}

			return _configuration.MiningDelayHours;
		}

		public Resources GetDynamicMinesResourcesCoeffs()
		{
			if (_dynamicMinesResourcesCoeffs == null)
			{
				return null;
			}

			// Hands out the result of Clone rather than the stored object.
			return _dynamicMinesResourcesCoeffs.Clone();
		}

		public int GetOccupiedMinesLimit()
		{
			if (_configuration == null)
			{
				return 0;
			}

			return _configuration.OccupiedMinesDefaultLimit;
		}

		public double GetFreeMineInactivityTimeoutHours()
		{
			if (_configuration == null)
			{
				return 0;
			}

			return _configuration.FreeMineInactivityTimeoutHours;
		}
	}
}
