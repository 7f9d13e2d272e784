/*
 * Sub-task limited to the abilities named in allowedAbility. Build maps each name to its ability
 * ID in vtoStrs, while display text comes from AbilitiesController.
 */
using UnityEngine;

public class MSubKillByAbility : MSubTask
{
	[SerializeField]
	string[] allowedAbility;
	
	public MSubKillByAbility ()
	{
	
	}


	public override void Build ()
	{
		base.Build();
		vtoStrs.Clear();
		foreach (var abilityName in allowedAbility)
		{
			int id = Singleton<AbilitiesController>.Instance.GetAbilityID(abilityName);
			vtoStrs.Add(id, abilityName);
		}
	}

	public override string ConvertVToStr (float v)
	{
		return Singleton<AbilitiesController>.Instance.GetAbilityName((int)v);
	}
}
