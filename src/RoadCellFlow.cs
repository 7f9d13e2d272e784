using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flow with spawn road cells
/// </summary>
[ExecuteInEditMode]
public class RoadCellFlow : MonoBehaviour {
    /// <summary>
    /// Generation data from spawn point
    /// </summary>
    [Serializable]
    public struct CellFlow
    {
        /// <summary>
        /// Position at which this set of road pieces starts; Sort orders the list by this value.
        /// </summary>
        public float            showAt;       //показывать в позиции
        public int              poolFillCount;//предварительно созданные блоки
        public RoadBlock[]      roadsPrefabs; //набор префабов
    };
    public List<CellFlow>       cellFlows = new List<CellFlow>();
    public float                totalSize = 310;

    private static Comparison<CellFlow> lw;
    public void Sort()
    {
        // List.Sort is unstable, so entries with equal showAt may swap order.
        cellFlows.Sort(new Comparison<CellFlow>((CellFlow t1, CellFlow t2) => {
            return t1.showAt.CompareTo(t2.showAt);
            })
        );
    }
}
