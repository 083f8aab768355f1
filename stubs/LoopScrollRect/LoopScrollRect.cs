// LoopScrollRect replacement (UnityEngine.UI, the pooled variant): holds a cell for every index, without virtualization, taken from and given back to the caller's pool.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Cells 0..totalCount-1 come from GetObjectFromPool(index), in index order; removed cells go
	/// to ReturnObjectToPool. While enabled, each frame's LateUpdate adds the missing cells and
	/// returns those beyond totalCount, as the list shows them.
	/// </summary>
	public class LoopScrollRect : UIBehaviour
	{
		public RectTransform content;
		public int totalCount;
		public Func<int, Transform> GetObjectFromPool;
		public Action<Transform> ReturnObjectToPool;
		/// <summary>Frames for which a scroll skips its acceleration; there is no scrolling headless.</summary>
		public int SkipAccelerationOnNextCalculation;

		readonly List<Transform> cells = new List<Transform>();

		/// <summary>Returns every cell to the pool, the last first.</summary>
		public void ClearCells()
		{
			for (var i = cells.Count - 1; i >= 0; i--)
			{
				var cell = cells[i];
				cells.RemoveAt(i);
				if (ReturnObjectToPool != null) ReturnObjectToPool(cell);
			}
		}

		/// <summary>Returns every cell and requests them again, so each index gets its current content.</summary>
		public void RefreshAndRefillCells()
		{
			ClearCells();
			Fill();
		}

		/// <summary>Stops the scroll's inertia; nothing moves headless.</summary>
		public void StopMovement() { }

		void LateUpdate() { Fill(); }

		void Fill()
		{
			while (cells.Count > Math.Max(0, totalCount))
			{
				var cell = cells[cells.Count - 1];
				cells.RemoveAt(cells.Count - 1);
				if (ReturnObjectToPool != null) ReturnObjectToPool(cell);
			}
			while (GetObjectFromPool != null && cells.Count < totalCount)
				cells.Add(GetObjectFromPool(cells.Count));
		}
	}
}
