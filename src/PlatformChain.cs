/*
 * Builds a run of pooled platforms from a list of cells. Each step picks a platform from the
 * cell's group and places it at the chain pointer. When the cell says shift, the pointer moves to
 * that platform's end point rounded to halves. The next cell then offsets the pointer from there,
 * or from the first position. A looped chain cycles its cells; either way at most maxChainLenght
 * platforms are built. The gizmo walks the same cells without building platforms.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlatformChain : EnvObject {

	public ChainCellInfo[] chain;

	public bool isItLooped = false;

	public Vector2 loopedShift = new Vector2();
	public Vector2 firstShift = new Vector2();
	public int maxChainLenght = 5;

    void OnDisable()
    {
        
    }

	public override void Spawn(int seed)
	{
		float minYLine = int.MaxValue;

        // An empty chain, or a roll above spawnChance, builds nothing.
        if (
            chain.Length == 0 || PseodoRandom.NoiseX01(seed + (int)transform.position.x, PseodoRandom.SeedID.SEED_PLATFORM) > spawnChance
        )
        {
            return;
        }

		Vector2 chainPointer = transform.position;

		// Snaps to whole units: x is truncated toward zero and y is floored.
		chainPointer = new Vector2(((int)chainPointer.x), Mathf.FloorToInt(chainPointer.y));

		chainPointer += firstShift;

		Vector2 chainFirstPointer = chainPointer;

		int currentChainPoint = 0;
		// The counter is already 1 here, so with 3 cells, no loop and a max of 5, cells 0, 1 and 2
		// spawn and the loop stops at 4; when looped, 5 platforms spawn.
		ChainCellInfo ccInfo = chain[currentChainPoint++ % chain.Length];

		Platform prevPlatformElement = null;

        while ((isItLooped || (currentChainPoint <= chain.Length)) && currentChainPoint <= maxChainLenght)
        {
            // seed++ gives each step its own pick.
            Platform selectedPlatformPrefab = ccInfo.platformGroup.GetPrefabePlane(seed++ * 67);

            Platform selectedPlatformElement = SpawnInCell(selectedPlatformPrefab, chainPointer, prevPlatformElement, ccInfo.isCentered);

            prevPlatformElement = selectedPlatformElement;
            
            Vector3 platformWordPosition = selectedPlatformElement.transform.position;

			if (platformWordPosition.y < minYLine)
			{
				minYLine = platformWordPosition.y;
			}

			if (ccInfo.shift)
			{
				chainPointer.x = Utils.RoundToHalf(platformWordPosition.x + selectedPlatformElement.endPoint.x);
				chainPointer.y = Utils.RoundToHalf(platformWordPosition.y + selectedPlatformElement.endPoint.y);
			}

			ccInfo = chain[currentChainPoint++ % chain.Length];
			// Local cells offset from the current pointer; the others offset from the first
			// pointer.
			chainPointer = ccInfo.local ? chainPointer += ccInfo.cellID : chainFirstPointer + ccInfo.cellID;
		}
    }

	protected virtual Platform SpawnInCell(Platform platformPrefab, Vector2 chainPointer, Platform prevPlatform, bool isCentered) {
		
		Platform platform = (Platform)platformPrefab.GetFromPool();
		
		if (isCentered)
		{
			// A centered platform sits half a unit right of the pointer, ignoring startPoint.x;
			// otherwise its start point lands exactly on the pointer.
			platform.transform.position = new Vector3(chainPointer.x + 0.5f, chainPointer.y - platform.startPoint.y, 0);
		} else {
			platform.transform.position = new Vector3(chainPointer.x - platform.startPoint.x, chainPointer.y - platform.startPoint.y, 0);
		}

		// Build(true) flags the pooled instance to auto-destroy.
		platform.Build(true);
		return platform;
	}
	
	void OnDrawGizmos()
	{
		Vector2 chainPointer = transform.position;
		chainPointer = new Vector2(Mathf.FloorToInt(chainPointer.x), Mathf.FloorToInt(chainPointer.y));
		chainPointer += firstShift;

		Vector2 chainFirstPointer = chainPointer;
		Vector3 shiftPlatform = Vector3.zero;

		int currentChainPoint = 0;

        if (chain == null || chain.Length == 0)
            return;

        ChainCellInfo ccInfo = chain[currentChainPoint++ % chain.Length];

        Gizmos.color = Color.green;
        while ((isItLooped || (currentChainPoint <= chain.Length)) && currentChainPoint <= maxChainLenght)
		{
			Vector3 size = new Vector3(chainPointer.x, chainPointer.y, 0);
			// Each cube is offset by half a unit so it sits in the middle of its cell.
			Gizmos.DrawCube(shiftPlatform + size + new Vector3(0.5f, 0.5f, 0.5f), new Vector3(0.4f, 0.4f, 0.4f));

			ccInfo = chain[(currentChainPoint++) % chain.Length];
			
			if (ccInfo.local) {
				chainPointer += ccInfo.cellID;
			} else {
				chainPointer = ccInfo.cellID + chainFirstPointer;
			}
		}
	}
}
