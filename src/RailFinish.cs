/*
 * Rail type with no members beyond RailAbstract's curve rail, so it can be told apart from other
 * rails by its type.
 */
using UnityEngine;

public class RailFinish : RailAbstract
{
	
}
