using System;
using System.Collections.Generic;
using App.Core;

namespace SydeDex
{
	public class AccountRemovalJob
	{
		public List<int> indexRemove = new List<int>();

		public void RemoveSelectedIndices()
		{
			// The indices come sorted ascending: removing the last first keeps the others valid.
			for (int k = this.indexRemove.Count - 1; k >= 0; k--)
			{
				MemoryReader.ResetAccount(this.indexRemove[k], true, false);
			}
		}
	}
}
