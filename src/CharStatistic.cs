/*
 * Per-character totals of kills and deaths, plus a count of deaths for each ability name.
 */
using System.Collections.Generic;

public struct CharStatistic {
	public IntEnc totalKills;
	public IntEnc totalDeath;
	public Dictionary<string, int> deathByAbilities;

	/// <summary>
	/// Use this constructor: a default struct has a null dictionary, so AddDeathByAbility would
	/// throw.
	/// </summary>
	public CharStatistic(int defaultVaule) {
		totalKills = new IntEnc(defaultVaule);
		totalDeath = new IntEnc(defaultVaule);
		deathByAbilities = new Dictionary<string, int>();
	}

	/// <summary>
	/// The first death by a name stores 1 and each later one adds 1, so two calls give 2.
	/// </summary>
	public void AddDeathByAbility(string deathByName) {
		if (deathByAbilities.ContainsKey(deathByName)) {
			deathByAbilities[deathByName]++;
			return;
		}

		deathByAbilities[deathByName] = 1;
	}
}
