/*
 * Places a road segment on a grid, spawns its environment objects, feeds the main camera's rail
 * path and picks the next segment by weighted chance. BuildBlock takes a running cursor, places
 * the block so that its start sits on the cursor, then moves the cursor to the block's end.
 * MakeBlockInfo builds the block's end point and cumulative chain chances, and GetNextChain reads
 * those chances. Because the component also runs in edit mode, Update keeps snapping the block to
 * cell centres.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class RoadBlock : MonoBehaviour
{
    protected BlockInfo _blockInfo;

    /// <summary>
    /// Slopes strictly between -0.1 and 0.1 count as flat; a slope of exactly 0.1 is neither flat
    /// nor up.
    /// </summary>
    protected static float roadDirectionTreshold  = 0.1f;

	[SerializeField]
	protected ChainInfo[] chained;

	[SerializeField]
	protected float chainDifficulty;

    [SerializeField]
	private GameObject startAnchor;
    [SerializeField]
	private GameObject endAnchor;

	[SerializeField]
	private RailCamera railCamera;

	[SerializeField]
	private EnvObject[] envObjects;

	private float fixChances;

    public BlockInfo blockInfo
    {
		get 
        {
			return _blockInfo;
		}
		set 
        {
			_blockInfo = value;
		}
	}
		

	public float ChainDifficulty
	{
		get
		{
			return chainDifficulty;
		}
	}


    public Vector2  BlockStartPoint
    {
        get { return new Vector2( -0.5f, 0.5f); }
    }

	public Vector2 BlockEndPoint
    {
        get{ return blockInfo.endPoint; }
    }

	public int blockInfoID
    {
        get;
        private set;
    }

    private void Awake()
    {
    }

	public void Clear()
	{
		foreach( var envObj in envObjects )
			envObj.Clear();
	}

	protected static float platformMinDstToRoadBlock = 1f;


	/// <summary>
	/// On entry blockPointPos is where this block's start belongs; on return it is where the next
	/// block's start belongs.
	/// </summary>
	public void BuildBlock(RoadGenerator roadGen, RoadBlock blockPrefab, ref Vector2 blockPointPos)
    {
        if( _blockInfo == null )
        {
		    blockInfo = roadGen.GetBlockInfo( blockPrefab );
        }

		gameObject.SetActive( true );

	    // Moving back by the start point makes the start land on the cursor, so a cursor of (3,2)
	    // gives an origin of (3.5,1.5).
	    blockPointPos += -BlockStartPoint;
		Vector3 pos = new Vector3( blockPointPos.x, blockPointPos.y, 0 );
        transform.position = pos;
		PosToGridPosFix();

		// Environment objects get consecutive integer x values, starting from the cursor's x
		// truncated to an integer.
		int x = (int)blockPointPos.x;
		foreach( var envObj in envObjects )
			envObj.Spawn(x++);

	    // With the default end point (9.5,0.5) and an origin of (3.5,1.5), the cursor moves to
	    // (13,2).
	    blockPointPos += BlockEndPoint;

		// x is truncated toward zero while y is floored, so the two differ only for negative
		// non-integer values.
		blockPointPos.x = (int)blockPointPos.x;
		blockPointPos.y = Mathf.FloorToInt(blockPointPos.y);
    
        MainCamera mainCam = Singleton<GameController>.Instance.GetMainCamera();

		// The rail runs start, first key, inner keys, last key, end, with each key offset by the
		// rail camera's position; the curve needs at least one key.
		if( railCamera != null )
	    {
			var destPos = railCamera.transform.position;

			var keys = railCamera.animCurve.keys;

			mainCam.AddLinearRailPoint( new Vector2( BlockStartPoint.x + pos.x, BlockStartPoint.y + pos.y ) );

			mainCam.AddLinearRailPoint( new Vector2( keys[0].time + destPos.x, keys[0].value + destPos.y ) );

			// Inner keys keep their tangents as curve points, while the first and last keys join
			// the straight segments.
			for( int i = 1; i < keys.Length - 1; i++ )
			{
				var key = keys[i];
				key.time   += destPos.x;
				key.value  += destPos.y;
				mainCam.AddRailPoint(key);
			}

			mainCam.AddLinearRailPoint( new Vector2( keys[keys.Length-1].time + destPos.x, keys[keys.Length-1].value + destPos.y ) );

			mainCam.AddLinearRailPoint( new Vector2( blockInfo.endPoint.x + pos.x, blockInfo.endPoint.y + pos.y ) );

		}
		else
		{
			mainCam.AddLinearRailPoint( new Vector2( BlockStartPoint.x + pos.x, BlockStartPoint.y + pos.y ) );
			mainCam.AddLinearRailPoint( new Vector2( blockInfo.endPoint.x + pos.x, blockInfo.endPoint.y + pos.y ) );
		}

    }


    private void OnDisable()
    {

    }

    /// <summary>
    /// Returns the first entry whose cumulative chance exceeds the given chance: with cumulative
    /// chances 0.75 and 1.0, a chance of 0.8 picks the second entry, and a chance of 1 or more gets
    /// null.
    /// </summary>
    private RoadBlock GetChain(List<ChainInfo> chains, float chance)
    {
		for( int i = 0; i < chains.Count; i++ )
    	{
            if( chains[i].fixChances > chance )
            {
				return chains[i].spawnChain;
            }
    	}

        return null;
    }

    public RoadBlock GetNextChain(float rand)
    {
		// A block without a chain list asks the level for a random road.
		return blockInfo.chained == null ?
            Singleton<GameController>.Instance.level.GetRndRoad( rand )
            :
            GetChain( blockInfo.chained, rand );
    }

    public float GetRoadUpDirect()
    {
		// Rise from start to end; the default end point gives 0.5 - 0.5 = 0, so the road counts as
		// flat.
		return blockInfo.endPoint.y - BlockStartPoint.y;
    }


    public bool IsRoadFlat()
    {
        return Mathf.Abs( GetRoadUpDirect() ) < roadDirectionTreshold;
    }

    public bool IsRoadUp()
    {
        return GetRoadUpDirect() > roadDirectionTreshold;
    }


	public bool IsRoadDown()
	{
		return GetRoadUpDirect() < -roadDirectionTreshold;
	}


	public BlockInfo MakeBlockInfo(int blockInfoID)
	{
		blockInfo = new BlockInfo();

		blockInfo.endPoint   = new Vector2( 10f, 0f ) + BlockStartPoint;
		this.blockInfoID = blockInfoID;

		GenChainChances( blockInfo );

		return blockInfo;
	}

	private void GenChainChances(BlockInfo blockInfo)
	{
		// With no entries, chained stays null, so GetNextChain uses the level's random road.
		if(chained.Length == 0)
			return;

		// The list is new, but its ChainInfo objects are the serialized ones, so fixChances is
		// written onto them.
		blockInfo.chained = new List<ChainInfo>(chained);

		float chancesAll = 0f;

		foreach(var chain in blockInfo.chained)
		{
			chancesAll += chain.chance;
		}

		blockInfo.chained.Sort( ( a, b ) => { return a.chance > b.chance ? -1 : ( a.chance < b.chance ? 1 : 0 ); } );

		float chance = 0f;
		foreach(var spawnChance in blockInfo.chained)
		{
			// Weights 2, 1, 1 give cumulative chances of 0.5, 0.75 and 1.0.
			chance += spawnChance.chance / chancesAll;
			spawnChance.fixChances = chance;
		}
	}



	private void PosToGridPosFix()
	{
		var pos = transform.position;
		pos.z = 0;
		// Snaps to cell centres, so 3.2 becomes 3.5 and -0.2 becomes -0.5.
		pos.x = Mathf.Floor( pos.x ) + 0.5f;
		pos.y = Mathf.Floor( pos.y ) + 0.5f;
		transform.position = pos;
	}

	private void Update() 
    {
		PosToGridPosFix();
    }

   

    private void OnDrawGizmos()
    {
    }



	[Serializable]
	public class ChainInfo
	{
		public RoadBlock spawnChain;
		public float chance;

        /// <summary>
        /// Not saved; GenChainChances fills it in at runtime.
        /// </summary>
        [NonSerialized]
        public float fixChances;

        public ChainInfo(RoadBlock spawnChain, float chance)
        {
            this.spawnChain = spawnChain;
            this.chance = chance;
        }
	}

	public class BlockInfo
	{
        public Vector2 endPoint;

        public List< ChainInfo > chained;

        public BlockInfo()
        {
        }

		/// <summary>
		/// This empties the list without setting it to null, so GetChain then returns null instead
		/// of falling back to the level.
		/// </summary>
		public void Clear()
		{
			if( chained != null )
				chained.Clear();
		}
	}
}
