/*
 * Event payload pairing a task kind with up to two integers; the float constructors truncate
 * toward zero, so 2.9f becomes 2 and -1.5f becomes -1.
 */
using UnityEngine;

public struct MParameter
{
	public MTask.MParram mparram;
	public int value;
	public int value2;

	public MParameter(MTask.MParram mparram, int value)
	{
		this.mparram = mparram;
		this.value = value;
		this.value2 = 0;
	}

	public MParameter(MTask.MParram mparram, float value)
	{
		this.mparram = mparram;
		this.value = (int)value;
		this.value2 = 0;
	}	

	public MParameter(MTask.MParram mparram, float value, float value2)
	{
		this.mparram = mparram;
		this.value = (int)value;
		this.value2 = (int)value2;
	}
	

}
