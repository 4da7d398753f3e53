/*
 * Finds which UpdateOnVisible objects sit in the grid cells under the camera viewport, and changes
 * their visibleRendererCounter when they enter or leave that set. UpdateCulling turns the viewport
 * corners into a cell range and collects the objects listed in those cells into currentVisibles.
 * It then compares that set with the one from the previous call, adding one to each newcomer's
 * counter and taking one from each object that dropped out. The four sets persist between calls,
 * so Awake must run before the first UpdateCulling.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Magic.Visual;

[Serializable]
public class CullingGridManager : MonoBehaviour
{
    [Header("DON'T EDIT")]
    public float cellSize = 60f;
    /// <summary>
    /// Cell indices come from multiplying world offsets by this value, so it is expected to hold 1
    /// / cellSize. With cellSize 60, an offset of 130 gives 130 / 60 = 2.16, which truncates to
    /// column 2.
    /// </summary>
    public float cellSizeInv;
    public float maxRadius = 200f;
    public float minRadius;
    [SerializeField]
    public CellData[] cellsGrid;
    public Rect bound;
    public int gridResolutionX;
    public int gridResolutionY;
    HashSet<UpdateOnVisible> previousVisibles;
    HashSet<UpdateOnVisible> currentVisibles;
    HashSet<UpdateOnVisible> exitVisibles;
    HashSet<UpdateOnVisible> enterVisibles;
    int startX;
    int startY;
    int endX;
    int endY;

    public void Awake()
    {
        previousVisibles = new HashSet<UpdateOnVisible>();
        currentVisibles = new HashSet<UpdateOnVisible>();
        exitVisibles = new HashSet<UpdateOnVisible>();
        enterVisibles = new HashSet<UpdateOnVisible>();
    }
    public void UpdateCulling()
    {
        // Start indices truncate and clamp at 0. End indices are exclusive, using floor + 1 and
        // capped at the resolution. Example: an upper-right corner 250 units past bound gives
        // floor(250 / 60) + 1 = 5, so columns 0 to 4 are scanned.
        startX = Math.Max(0, (int)((SingletonNoEdit<PlayerCamera>.singleton.ViewportBottomLeft.x - bound.position.x) * cellSizeInv));
        startY = Math.Max(0, (int)((SingletonNoEdit<PlayerCamera>.singleton.ViewportBottomLeft.y - bound.position.y) * cellSizeInv));
        endX = Math.Min(gridResolutionX, Mathf.FloorToInt((SingletonNoEdit<PlayerCamera>.singleton.ViewportUpRight.x - bound.position.x) * cellSizeInv) + 1);
        endY = Math.Min(gridResolutionY, Mathf.FloorToInt((SingletonNoEdit<PlayerCamera>.singleton.ViewportUpRight.y - bound.position.y) * cellSizeInv) + 1);
        
        // previousVisibles was cleared at the end of the last call, so after this copy it holds
        // exactly that call's visible set for the comparison below.
        foreach(UpdateOnVisible visible in currentVisibles)
        {
            previousVisibles.Add(visible);
        }

        currentVisibles.Clear();

        int cellIdx = 0;
        for (int x = startX; x < endX; x++)
        {
            for (int y = startY; y < endY; y++)
            {
                cellIdx =  y * gridResolutionX + x;
                
                // Cells with no list are skipped.
                if(cellsGrid[cellIdx].updateOnVisibles == null)
                    continue;

                for (int k = 0; k < cellsGrid[cellIdx].updateOnVisibles.Length; k++)
                {
                    // The HashSet ignores duplicates, so an object listed in several visible cells
                    // is counted once.
                    currentVisibles.Add(cellsGrid[cellIdx].updateOnVisibles[k]);
                }
            }
        }

        foreach(UpdateOnVisible visible in currentVisibles)
        {
            if(!previousVisibles.Contains(visible))
                enterVisibles.Add(visible);
        }

        foreach(UpdateOnVisible visible in previousVisibles)
        {
            if(!currentVisibles.Contains(visible))
                exitVisibles.Add(visible);
        }

        // Counters change only on a transition, so an object that stays visible across calls is
        // not incremented again.
        foreach(UpdateOnVisible visible in enterVisibles)
        {
            try
            {
                visible.visibleRendererCounter++;
            }
            catch
            {
                Magic.Helpers.MagicDebug.DebugLogError("UPDATE ON VISIBLE ERROR !!!");
            }
        }

        foreach(UpdateOnVisible visible in exitVisibles)
        {
            try
            {
                visible.visibleRendererCounter--;
            }
            catch
            {
                Magic.Helpers.MagicDebug.DebugLogError("UPDATE ON VISIBLE ERROR !!!");
            }
        }

        // After this only currentVisibles keeps content, and it becomes the previous set on the
        // next call.
        exitVisibles.Clear();
        enterVisibles.Clear();
        previousVisibles.Clear();
    }
}
