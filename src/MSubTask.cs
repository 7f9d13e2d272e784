/*
 * Base sub-task: a condition on a task that compares a reported value with its own and formats a
 * message from a readable form of that value. Subclasses override ConvertVToStr for display and
 * TaskUpdate for polling, and Build assigns a load ID once.
 */
using UnityEngine;
using System;


[ExecuteInEditMode]
public class MSubTask : MonoBehaviour
{
	[Serializable]
	public class DictionaryStrByFloat : SerializableDictionary<float,string>{}
  
	public struct VToStr
	{
		public string str;
		public float v;
	};

	public enum SubCompare
	{
		COMPARE_NOT_EQUAL,
		COMPARE_EQUAL,
		COMPARE_LESS,
		COMPARE_MORE,
	}
	public enum SubTaskLevel
	{
		BASE,
		ABILITY,
		NONE
	}
	public string MSubParamName;
	public string message;
	public SubTaskLevel subTaskLevel;
	public SubCompare subCompare = SubCompare.COMPARE_EQUAL;
	public DictionaryStrByFloat vtoStrs = new DictionaryStrByFloat();
	public int loadID = -1;


	public virtual void Build ()
	{
		if(loadID == -1)
		{
			loadID = Singleton<MTaskController>.Instance.GetMaxSubTaskLoadID();
		}
	}

	/// <summary>
	/// The reported value goes on the left, e.g. COMPARE_LESS with input 3 and sub value 5 is true.
	/// </summary>
	public virtual bool IsValid (float inputValue, float subValue)
	{		
		switch (subCompare)
		{
			case SubCompare.COMPARE_NOT_EQUAL: return inputValue != subValue;
			case SubCompare.COMPARE_EQUAL: return inputValue == subValue;
			case SubCompare.COMPARE_LESS: return inputValue < subValue;
			case SubCompare.COMPARE_MORE: return inputValue > subValue;
			default: return false;		
		}
	}

	public virtual string ConvertVToStr (float v)
	{		
		
		return vtoStrs[v];
	}
	
	
	
	
	
	public string GetMessage (float subValue)
	{		
		// The message uses {0} for the converted value.
		return string.Format (message, ConvertVToStr(subValue));
	}
	
	public virtual void TaskUpdate ()
	{
		
	}	
	public virtual void Delete()
	{
		
	}
}
