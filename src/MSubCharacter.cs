/*
 * Sub-task that displays its value as a generated avatar name for that character number.
 */
using UnityEngine;

public class MSubCharacter : MSubTask
{
	public MSubCharacter ()
	{
		
	}

	public override string ConvertVToStr (float v)
	{

		return Singleton<GameController>.Instance.avatarController.GenAvatarName((int)v);
	}
}
