/*
 * Road block that holds a reference to a Finish object.
 */
using UnityEngine;

public class FinishBlock : RoadBlock
{
    public Finish finish;
}
