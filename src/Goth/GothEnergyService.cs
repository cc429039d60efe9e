/*
 * Extends the energy service with a play check. A tutorial level that has never been played starts
 * free; any other level needs infinite energy or a positive energy balance in the player account.
 */
using CoreFramework;

namespace Goth
{
	public sealed class GothEnergyService : EnergyService
	{
		private LevelDataLoader m_levelDataLoader;
		private ProgressionService m_progressionService;
		
		public override void OnCompleteInitialisation()
		{
			base.OnCompleteInitialisation();

			m_progressionService = GlobalDirector.Service<ProgressionService>();
			m_levelDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<LevelData>() as LevelDataLoader;
		}

		public bool CanPlayLevel(int levelNumber, out bool freeLevel)
		{
			freeLevel = false;

			var isInfinite = IsInfinite();
			if (!isInfinite)
			{
				var isLevelTutorial = m_levelDataLoader.IsLevelTutorial(levelNumber);
				// A level counts as played once the progression data holds an entry for its
				// number.
				var hasLevelBeenPlayed = (m_progressionService.ProgressionData.m_levelData.ContainsKey(levelNumber));

				if(isLevelTutorial && !hasLevelBeenPlayed)
				{
					isInfinite = true;
					freeLevel = true;
				}
			}

			var hasEnoughEnergy = isInfinite;
			if (!hasEnoughEnergy)
			{
				var balance = m_bankService.GetBalance(k_currencyEnergy, GothIdentifiers.k_accountPlayer);
				hasEnoughEnergy |= balance > 0;
			}

			return hasEnoughEnergy;
		}
	}
}
