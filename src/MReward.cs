/*
 * Reward of a type and an amount v. PickReward applies it to the player's counters or unlocks an
 * item, and GetRewardPrefab finds the UI panel prefab for a reward type.
 */
using UnityEngine;


public class MReward
{
	public enum Type
	{
		SOUL,
		GEMS,
		STARS,
		TROPHY,
		CHARACTER,
		SKIN,
		SKINPART
	}
	public int v;
	public Type type;

	static RewardPanel[] prefabs;

	public MReward (Type type, int v)
	{
		this.type = type;
		this.v = v;
	}

	public void PickReward ()
	{
		switch (type)
		{
		case Type.SOUL:Singleton<PlayerInfo>.Instance.souls += v; break;
		case Type.GEMS:Singleton<PlayerInfo>.Instance.gems += v; break;	
		case Type.STARS:Singleton<PlayerInfo>.Instance.AddStarAndSerrialize(v, false); break;	
		case Type.TROPHY:Singleton<PlayerInfo>.Instance.trophy += v; break;
		// For characters, v is an index into charAvatars, not a count.
		case Type.CHARACTER:Singleton<GameController>.Instance.UnlockCharacter(Singleton<GameController>.Instance.avatarController.charAvatars [v]); break;
			
		case Type.SKINPART:
			// For skin parts, v is a skin part id; when the lookup returns null, nothing is
			// unlocked.
			var skinPart = Singleton<SkinController>.Instance.GetSkinPart(v);
			if(skinPart != null)
			{
				Singleton<GameController>.Instance.UnlockSkinPart(skinPart);
			}
			break;
		default : break;
		}
	}

	public static RewardPanel GetRewardPrefab(Type type)
	{		
		RewardPanel ans = null;
		if(prefabs == null)
		{
			// Loaded once from the Resources "Rewards" folder and shared by every later call.
			prefabs = Resources.LoadAll<RewardPanel>("Rewards");
		}
		// The loop does not stop at a match, so the last matching prefab wins; null means no
		// prefab has that type.
		foreach (var prefab in prefabs)
		{
			if(prefab.type == type)
			{
				ans = prefab;
			}
		}
		return ans;

	}
}
